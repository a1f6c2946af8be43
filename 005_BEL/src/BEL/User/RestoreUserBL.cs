/*
 * Restores Active Directory users in one of two ways, chosen by whether
 * SecurityHelper.IsADOperation accepts the caller. On the direct path each user goes to
 * UserDL.Create on its own and the results are merged. On the workflow path one restore request
 * per user is filed through MasterFacade, a notice mail goes out for each saved request, and a
 * profile row is stored when the user carries an image. The DataSet-based Create also hands off to
 * UserDL. Every other operation throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using SoldeVik.BFL;
using DAL.User;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;
using ActiveDirectoryManager.Common;
using DataClasses.Entities;
using ADUser = DalsaTra.ActiveDirectory.Objects.User;

namespace BEL.User
{
    public class RestoreUserBL : IFacade, IBusinessEntityFacade<List<ADUser>>
    {
        #region IBusinessEntityFacade<User> Members

        /// <summary>
        /// Create Restore User
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="domianId"></param>
        /// <param name="containerGuid"></param>
        /// <param name="iUser"></param>
        /// <param name="miscParams"></param>
        /// <returns></returns>
        public TortatiaMessage Create(List<ADUser> entity, int domianId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            TortatiaMessage message = MessageBuilder.CreateMessage();
            string retVal = string.Empty;
            string resource = string.Empty;
            List<string> msgPlaceHolder = null;

            if (SecurityHelper.IsADOperation(iUser))
            {
                UserDL userDL = null;
                // Each user gets its own UserDL call with a one-item list, so each user's outcome
                // is recorded as a separate message in restored.
                List<TortatiaMessage> restored = new List<TortatiaMessage>();
                foreach (ADUser user in entity)
                {
                    userDL = new UserDL();
                    restored.Add(userDL.Create(new List<ADUser>() { user }, domianId, containerGuid, iUser, null));
                }
                // A single result is returned as it is. Otherwise, including an empty list, the
                // results are merged into one bulk message labelled "Users".
                return restored.Count == 1 ? restored[0] : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Users", restored, ActiveDirectoryConstants.ADOperation.BulkCreate);
            }
            else
            {
                List<TortatiaMessage> cMesg = new List<TortatiaMessage>();
                // This default message is what is returned when entity is empty, because the loop
                // below then never replaces it.
                message = MessageBuilder.CreateMessage();

                foreach (ADUser user in entity)
                {
                    // A fresh workflow object per user makes each user a separate open request in
                    // the workflow table.
                    MireVo.ADM.Common.Utils.WorkFlowObject wFlowObj = new MireVo.ADM.Common.Utils.WorkFlowObject();
                    wFlowObj.ActionType = MireVo.ADM.Common.Utils.AppConstants.WF_ACTION.UPDATE;
                    wFlowObj.DomainId = domianId;
                    wFlowObj.ObjectGuid = user.Guid.ToString();
                    wFlowObj.ObjectName = user.UserName;
                    wFlowObj.ObjectType = MireVo.ADM.Common.Utils.AppConstants.WF_RequestType.USER;
                    // miscParams must be non-null and hold PAGE_ID boxed as an int, or this line
                    // throws out of Create. Requests already saved for earlier users in the list
                    // stay saved.
                    wFlowObj.PageId = (int)miscParams["PAGE_ID"];
                    wFlowObj.RequestedBy = iUser.UserGuid;
                    wFlowObj.WorkFlowDescription = MireVo.ADM.Common.Utils.AppConstants.WF_RequestDesc.REQUEST_FOR_RESTORE_USER_OBJECT;
                    wFlowObj.WorkFlowStatus = MireVo.ADM.Common.Utils.AppConstants.WF_STATUS.OPEN;

                    // The workflow object becomes a DataSet that MasterFacade saves to
                    // WORK_FLOW_CONFIG. A return of exactly "Success" means the request was saved,
                    // and any other return becomes the placeholder of the error message below.
                    System.Data.DataSet WorkFlowDs = MireVo.ADM.Common.ConvertData.WorkFlowConfigurator.CreateWFRequest(wFlowObj, iUser);
                    retVal = (new MasterFacade()).Create(WorkFlowDs, "WORKFLOW",
                    "WORK_FLOW_CONFIG", MireVo.ADM.Common.Utils.TortatiaUtils.GetPrincipalWithUserGuid(iUser));

                    // The notice mail goes out only for a request that was saved.
                    if (retVal == "Success")
                    {
                        MireVo.ADM.Common.Utils.TortatiaUtils.SendMailWhenWFRequested(user.UserName, iUser.UserName, iUser.UserGuid, domianId, iUser,
                            MireVo.ADM.Common.Utils.AppConstants.createOperation, MireVo.ADM.Common.Utils.AppConstants.userObject);
                    }

                    msgPlaceHolder = new List<string>();
                    if (retVal != "Success")
                    {
                        resource = "OBJECT_OPERATION_REQ_ERR_MSG";
                        msgPlaceHolder.Add(retVal);
                        message = MessageBuilder.CreateMessage(resource, msgPlaceHolder, DalsaTra.Utils.AppConstants.TortatiaMessageType.ERRORMESSAGE);
                        message.IsError = true;
                        cMesg.Add(message);
                    }
                    else
                    {
                        // Only a user with a profile image gets a USER_PROFILE row, converted from
                        // a fresh CreateUserTable DataSet and saved after the workflow request.
                        if (user.ProfileImage != null)
                        {
                            System.Data.DataSet userDs = DalsaTra.Persistance.DBAccess.GetDataSet(MireVo.ADM.Common.ConvertData.DBQuery.CommonQueries.dsCreateUserObjects,
                                MireVo.ADM.Common.ConvertData.DBQuery.CommonQueries.CreateUserTable);
                            MireVo.ADM.Common.ConvertData.ConvertUserToDS convertUser = new MireVo.ADM.Common.ConvertData.ConvertUserToDS();
                            userDs = convertUser.ConvertSingleUserInfo(userDs, user, iUser);
                            retVal = (new MasterFacade()).Create(userDs, "USER_PROFILE", "TABLE_GENERAL", MireVo.ADM.Common.Utils.TortatiaUtils.GetPrincipal(iUser));
                        }

                        // The success message names the request as the user name followed by "
                        // Request", as an update operation.
                        message = ADOperationValidator.ParseTortatiaMessage(wFlowObj.ObjectName + "  Request",
                        ActiveDirectoryConstants.ADOperation.Update);
                        cMesg.Add(message);
                    }
                }

                // With several users the per-user messages are merged. With one user, the last
                // message built is returned directly.
                if (entity.Count > 1)
                {
                    return ADOperationValidator.ParseTortatiaMessageForBulkOperation("Request", cMesg, ActiveDirectoryConstants.ADOperation.Update);
                }
                else
                {
                    return message;
                }
            }
        }

        /// <summary>
        /// Removed funcinaltily
        /// </summary>
        /// <returns></returns>
        public TortatiaMessage Delete(List<ADUser> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// removed funcinality
        /// </summary>
        /// <returns></returns>
        public TortatiaMessage PerformOperation(List<ADUser> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// removed funcinality
        /// </summary>
        /// <returns></returns>
        public TortatiaMessage Update(List<ADUser> entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region IFacade Members

        /// <summary>
        /// This path goes straight to UserDL with the caller's transaction, so it skips both the AD
        /// check and the workflow.
        /// </summary>
        public string Create(System.Data.DataSet ds, string tableName, System.Data.IDbTransaction transation, System.Security.Principal.IPrincipal user)
        {
            UserDL userDL = new UserDL();
            return userDL.Create(ds, tableName, transation, user);
        }

        public string Delete(System.Data.DataSet ds, string tableName, System.Data.IDbTransaction transation, string whereCondition, System.Security.Principal.IPrincipal user)
        {
            throw new NotSupportedException();
        }

        public string Update(System.Data.DataSet ds, string tableName, System.Data.IDbTransaction transation, System.Security.Principal.IPrincipal user)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
