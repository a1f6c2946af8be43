/*
 * Creates or updates Active Directory groups in bulk, and for each call chooses between acting on
 * the directory at once and filing approval workflow requests. Both public methods ask
 * SecurityHelper.IsADOperation about the caller. If it says yes, the whole list goes straight to a
 * data-layer class. Otherwise each group becomes its own workflow request, stored through
 * MasterFacade, and a notification mail goes out for each stored request. Per-group results are
 * gathered in a list and folded into one TortatiaMessage, so one group's failure does not stop the
 * others.
 */
using System.Data;
using System.Collections.Generic;
using System.Security.Principal;

using MireVo.ADM.Common.ConvertData.DBQuery;
using DAL.Group;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.ActiveDirectory.Objects;
using SoldeVik.BFL;
using MireVo.ADM.Common.ConvertData;
using MireVo.ADM.Common.Utils;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Persistance;
using ActiveDirectoryManager.Common;



namespace BEL.Group
{
    public partial class BulkGroupBL :  IFacade, IBusinessEntityFacade<List<DalsaTra.ActiveDirectory.Objects.Group>>
   {

        #region IBusinessEntityFacade<List<Group>> Members

        /// <summary>
        /// Creates the groups in entity for domianId. containerGuid is used only by the direct
        /// branch. In the workflow branch, miscParams must hold an int under PAGE_ID because it is
        /// unboxed for each group; a null miscParams or a missing key throws there. An empty list
        /// in that branch returns a bulk message built from an empty result list.
        /// </summary>
        public TortatiaMessage Create(List<DalsaTra.ActiveDirectory.Objects.Group> entity, int domianId, string containerGuid, DalsaTra.Entities.IUser iUser, Dictionary<string, object> miscParams = null)
        {
            if (ActiveDirectoryManager.Common.SecurityHelper.IsADOperation(iUser))
            {
                BulkGroupDL bulkGroupDL = new BulkGroupDL();
                return bulkGroupDL.Create(entity,domianId,containerGuid,iUser);
            }
            else
            {
                 List<TortatiaMessage> msgList = new List<TortatiaMessage>();
                 TortatiaMessage cMessage1 = MessageBuilder.CreateMessage();
                 string wfResult = string.Empty;
                foreach (DalsaTra.ActiveDirectory.Objects.Group group in entity)
                {
                    // A fresh dataset shaped by CommonQueries is loaded for each group, so rows
                    // from one group never carry into the next request.
                    DataSet dsGroupToBindObject = DBAccess.GetDataSet(CommonQueries.dsGroupQuery, CommonQueries.groupTables);
                    ConvertGroupToDS convertGroupToDs = new ConvertGroupToDS();
                    dsGroupToBindObject = convertGroupToDs.ConvertGroupData(dsGroupToBindObject, group, iUser);
                    MasterFacade masterFacade = new MasterFacade();
                    // The group row is stored before the request is built. The request then reads
                    // GROUP_ID and GROUP_NAME from row 0 of AD_GROUP, so ConvertGroupData must
                    // leave at least one row in that table.
                    masterFacade.Create(dsGroupToBindObject, "AD_GROUP", "AD_GROUP", MireVo.ADM.Common.Utils.TortatiaUtils.GetPrincipal(iUser));
                    WorkFlowObject wfObject = new WorkFlowObject();
                    wfObject.ActionType = AppConstants.WF_ACTION.CREATE;
                    wfObject.DomainId = domianId;
                    wfObject.ObjectGuid = dsGroupToBindObject.Tables["AD_GROUP"].Rows[0]["GROUP_ID"].ToString();
                    wfObject.ObjectName = dsGroupToBindObject.Tables["AD_GROUP"].Rows[0]["GROUP_NAME"].ToString();
                    wfObject.ObjectType = AppConstants.WF_RequestType.AD_GROUP_REQ;
                    // PAGE_ID is read on every pass and left in the dictionary, unlike
                    // PerformOperation, which removes it.
                    wfObject.PageId = (int)miscParams["PAGE_ID"];
                    wfObject.RequestedBy = iUser.UserGuid;
                    wfObject.WorkFlowDescription = AppConstants.WF_RequestDesc.GROUP_CREATE_REQ;
                    wfObject.WorkFlowStatus = AppConstants.WF_STATUS.UN_ATTENDED;
                    // WorkFlowConfigurator turns the filled request object into a dataset, which
                    // MasterFacade stores under WORKFLOW / WORK_FLOW_CONFIG. The returned string
                    // is compared with the literal Success to decide the outcome.
                    DataSet dsWorkFlow = WorkFlowConfigurator.CreateWFRequest(wfObject, iUser);
                    wfResult = masterFacade.Create(dsWorkFlow, "WORKFLOW", "WORK_FLOW_CONFIG", MireVo.ADM.Common.Utils.TortatiaUtils.GetPrincipalWithUserGuid(iUser));
                    // Mail goes out only for a request that was stored.
                    if (wfResult == "Success")
                    {
                        MireVo.ADM.Common.Utils.TortatiaUtils.SendMailWhenWFRequested(dsGroupToBindObject.Tables["AD_GROUP"].Rows[0]["GROUP_NAME"].ToString(), iUser.UserName, iUser.UserGuid, domianId, iUser, AppConstants.createOperation, AppConstants.groupObject);
                    }

                        string code = string.Empty;
                        List<string> listarg = new List<string>();
                        // Any result other than Success counts as a failure. The returned text
                        // becomes the argument of an OBJECT_OPERATION_REQ_ERR_MSG error message,
                        // and IsError is set on it.
                        if (wfResult != "Success")
                        {
                            code = "OBJECT_OPERATION_REQ_ERR_MSG";
                            listarg.Add(wfResult);
                            cMessage1 = MessageBuilder.CreateMessage(code, listarg, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
                            cMessage1.IsError = true;
                            msgList.Add(cMessage1);
                        }
                        else
                        {
                            // A stored request adds a per-group message made from the object name
                            // followed by "  Request".
                            msgList.Add(ADOperationValidator.ParseTortatiaMessage(wfObject.ObjectName+"  Request", ActiveDirectoryConstants.ADOperation.Update));
                        }
                }
                // Folds the per-group messages, in list order, into the one message returned for
                // the whole batch.
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Request", msgList, ActiveDirectoryConstants.ADOperation.Update);
            }
        }

        #endregion

        #region IBusinessEntityFacade<List<Group>> Members


        /// <summary>
        /// When the caller may not act directly, files one update request per group. In the direct
        /// branch, the list and miscParams go to GroupDAL.Delete. The workflow branch needs
        /// miscParams to be non-null and to hold PAGE_ID as a boxed int.
        /// </summary>
        public TortatiaMessage PerformOperation(List<DalsaTra.ActiveDirectory.Objects.Group> entity, int domianId, DalsaTra.Entities.IUser iUser, Dictionary<string, object> miscParams = null)
        {
            if (ActiveDirectoryManager.Common.SecurityHelper.IsADOperation(iUser))
             {

                 GroupDAL groupDL = new GroupDAL();
                 return groupDL.Delete(entity, domianId, iUser, miscParams);
             }
             else
             {
                 List<TortatiaMessage> msgList = new List<TortatiaMessage>();
                 TortatiaMessage cMessage1 = MessageBuilder.CreateMessage();
                 
                 string wfResult = string.Empty;
                 // PAGE_ID is read once before the loop because the first pass removes it from
                 // miscParams.
                 int pageId=(int)miscParams["PAGE_ID"];
                 foreach (DalsaTra.ActiveDirectory.Objects.Group group in entity)
                 {
                     MasterFacade masterFacade = new MasterFacade();
                     WorkFlowObject wfObject = new WorkFlowObject();
                     CommonManager commonManager = new CommonManager(domianId,iUser);
                     wfObject.ActionType = AppConstants.WF_ACTION.UPDATE;
                     wfObject.PageId = pageId;
                     wfObject.DomainId = domianId;
                     // The request's object id is the first element of group.SecurityUsers. That
                     // value must be an object[] with at least one entry, or this line throws.
                     wfObject.ObjectGuid = ((object[])group.SecurityUsers)[0].ToString();
                     wfObject.ObjectName = group.CommonName;
                     wfObject.ObjectType = AppConstants.WF_RequestType.AD_GROUP_REQ;
                     wfObject.RequestedBy = iUser.UserGuid;
                     wfObject.WorkFlowDescription = AppConstants.WF_RequestDesc.GROUP_UPDATE_REQ;
                     wfObject.WorkFlowStatus = AppConstants.WF_STATUS.UN_ATTENDED;
                     // Removing a key that is already gone does nothing, so later passes leave the
                     // dictionary as it is. The same dictionary instance, now without PAGE_ID, is
                     // attached to every request.
                     miscParams.Remove("PAGE_ID");
                     wfObject.MiscRequestParams = miscParams;
                     wfObject.WorkFlowRequestObject = group;
                     // Unlike in Create, the group object and the remaining miscParams travel
                     // inside the request. The dataset comes from CreateWFRequestWithAttributes
                     // and is stored under WORKFLOW_ATRRIBUTES_CONFIG.
                     DataSet dsWorkFlow = WorkFlowConfigurator.CreateWFRequestWithAttributes(wfObject, iUser);
                     wfResult=masterFacade.Create(dsWorkFlow, "WORKFLOW", "WORKFLOW_ATRRIBUTES_CONFIG", MireVo.ADM.Common.Utils.TortatiaUtils.GetPrincipalWithUserGuid(iUser));
                     // Mail goes out only for a request that was stored.
                     if (wfResult == "Success")
                     {
                         MireVo.ADM.Common.Utils.TortatiaUtils.SendMailWhenWFRequested(group.CommonName, iUser.UserName, iUser.UserGuid, domianId,iUser,AppConstants.updateOperation, AppConstants.groupObject);
                     }
                     string code = string.Empty;
                     List<string> listarg = new List<string>();
                     if (wfResult != "Success")
                     {
                         code = "OBJECT_OPERATION_REQ_ERR_MSG";
                         listarg.Add(wfResult);
                         cMessage1 = MessageBuilder.CreateMessage(code, listarg, DalsaTra.Utils.AppConstants.TortatiaMessageType.Error);
                         cMessage1.IsError = true;
                         msgList.Add(cMessage1);
                     }
                     else
                     {
                         msgList.Add(ADOperationValidator.ParseTortatiaMessage(wfObject.ObjectName + "  Request", ActiveDirectoryConstants.ADOperation.Update));
                     }
                 }
                 return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Request", msgList, ActiveDirectoryConstants.ADOperation.Update);

             }
        }

        #endregion
    }
}
