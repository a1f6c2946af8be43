using System;
using System.Collections.Generic;
using System.Linq;
using GPMGMTLib;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Objects.Audit;
using DalsaTra.Utils;
using System.DirectoryServices.ActiveDirectory;
using System.IO;
using System.DirectoryServices;
using System.Security.Principal;
using DalsaTra.Filters;
using System.Management;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Wraps the GPMC COM API for one domain. Each public method builds its own GPM and GPMDomain
    /// objects, so calls share no COM state apart from DomainName and the cMessage field.
    /// </summary>
    public class GPMGMTManager:BaseManager
    {

        #region local variables
        #region Public Variables

        /// <summary>
        /// Resolved once in the constructor from the domain id and passed to every GPM.GetDomain
        /// call. Changing it after construction redirects all later operations.
        /// </summary>
        public string DomainName;

        #endregion

        #region Private variables

        /// <summary>
        /// Shared result field, overwritten by ImportGpoSetting and RestoreBackupGPOs. A value from
        /// an earlier call can remain on the instance, so one instance should not serve concurrent
        /// calls.
        /// </summary>
        TortatiaMessage cMessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Warning);

        #endregion
        #endregion

        #region Constructor

        /// <summary>
        /// overloaded constructor for passing domain id to the constructor
        /// </summary>
        /// <param name="domainId"></param>
        /// <param name="iUser"></param>
        public GPMGMTManager(int domainId,IUser iUser)
        {
            // DomainId is also passed to AuditManager, so audit entries and GPM operations target
            // the same domain.
            DomainId = domainId;
            IUser = iUser;
            // The friendly name is the DNS form that GPM.GetDomain expects. GetRSOPData also takes
            // its first label as the account prefix.
            DomainName = ValidValuesFinder.GetFriendlyDomainName(domainId);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// method to import the settings of the selected backup into the GPO
        /// </summary>
        /// <param name="gpmgmtOBJ"></param>
        /// <returns>TortatiaMessage</returns>
        public TortatiaMessage ImportGpoSetting(GPMGMT gpmgmtOBJ)
        {
            // The first statements run inside the try, so lookup, import and audit failures all
            // become a message from ProcessException instead of an exception.
            String strMessage = string.Empty;
            try
            {
                    //Declares the objects and interfaces to be used
                    GPM objGPM = new GPM();
                    GPMConstants objConstants;
                    GPMDomain objDomain;
                    GPMBackupDir objBackupDir;
                    GPMSearchCriteria objSearchCriteria;
                    GPMGPOCollection objGPOCollection;
                    GPMGPO objGPO;

                    //Returns the constants object for convenient access to constants
                    objConstants = objGPM.GetConstants();

                    //Gets a reference to the domain by its name
                    objDomain = objGPM.GetDomain(DomainName, "", objConstants.UseAnyDC);

                    //Backup folder to import from
                    objBackupDir = objGPM.GetBackupDir(gpmgmtOBJ.BackupPath);

                    //Initialize a search criteria object to find the GPO by its id
                    objSearchCriteria = objGPM.CreateSearchCriteria();

                    // The search is an exact match on the GPO GUID, so at most one GPO is expected
                    // back.
                    objSearchCriteria.Add(objConstants.SearchPropertyGPOID, objConstants.SearchOpEquals, gpmgmtOBJ.GPOId);
                    objGPOCollection = objDomain.SearchGPOs(objSearchCriteria);
                    // GPM collections are 1-based, so [1] is the first match. If nothing matches,
                    // the indexer throws and the catch turns that into the returned message.
                    objGPO = (GPMGPO)objGPOCollection[1];

                    // Import takes migration table and progress arguments by ref and gives back a
                    // cancel object. They stay null because the call runs synchronously.
                    object cancel = null;
                    object migrationTable = null;
                    object progress = null;
                    //Import the settings of the selected backup into the GPO
                    objGPO.Import(0, objBackupDir.GetBackup(gpmgmtOBJ.BackupID), ref migrationTable, ref progress, out cancel);

                    // The audit and the success message are reached only after Import returns
                    // without throwing.
                    strMessage = "OBJECT_IMPORTED_SUCCESSFULLY_MSG";
                    AuditManager.AuditObject(gpmgmtOBJ, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                    cMessage = MessageBuilder.CreateMessage(strMessage, new List<string> { "GPOSettings" }, AppConstants.TortatiaMessageType.Success);
            }
            catch (Exception ex)
            {
                cMessage = ADOperationValidator.ProcessException(ex, gpmgmtOBJ.GPOName);
            }
            return cMessage;
        }

        /// <summary>
        /// method to RestoreBackupGPOs 
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage RestoreBackupGPOs(GPMGMT gpmgmtObj)
        {
            // Declared outside the try so the finally block can release the reference. The COM
            // object itself is freed only when the runtime releases it.
            GPM gpmObj = null;
            String strMessage = string.Empty;

            try
            {
                gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMBackupDir gpmBackupDir = gpmObj.GetBackupDir(gpmgmtObj.BackupPath);
                object progress = null;
                object cancel;
                IGPMDomain restoreDomain;
                // RestoreGPO is called through the IGPMDomain interface. The backup itself carries
                // the GPO identity, so no GPO search is needed.
                restoreDomain = (IGPMDomain)gpmDomain;
                // DoNotValidateDC skips the check on the chosen domain controller that GPMC would
                // otherwise do before restoring.
                restoreDomain.RestoreGPO(gpmBackupDir.GetBackup(gpmgmtObj.BackupID), gpmConstants.DoNotValidateDC, ref progress, out cancel);
                strMessage = "OBJECT_RESTORED_SUCCESSFULLY_MSG";
                AuditManager.AuditObject(gpmgmtObj, DomainId, ActiveDirectoryConstants.ActionType.Restore, IUser);
                // Name and GUID are joined as "name-guid", for example "Default-{…}", so GPOs that
                // share a name stay distinct in the message.
                cMessage = MessageBuilder.CreateMessage(strMessage, new List<string> { gpmgmtObj.GPOName+ "-" + gpmgmtObj.GPOId }, AppConstants.TortatiaMessageType.Success);
            }
            catch (Exception ex) {
                cMessage = ADOperationValidator.ProcessException(ex, gpmgmtObj.GPOName);
            }
            finally
            {
                // This runs on both paths. It drops only the managed reference to the GPM object.
                gpmObj = null;
            }
            return cMessage;
        }

        /// <summary>
        /// method to get the report in HTML in Types:
        ///System.String
        /// </summary>
        /// <param name="gpmgmtObj">object of type gpmgmt</param>
        /// <returns>STRING: contains the report of active directory GPO </returns>
        #region GetGpoSettings
        public string GetGpoSettings(GPMGMT gpmgmtObj)
        {
            // Stays empty when no GPO matches the id or the report result is null. Errors are
            // rethrown rather than turned into an empty string.
            string strOutHtmlReport=string.Empty;
            try
            {

                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);

                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();
                gpmSearchCriteria.Add(gpmConstants.SearchPropertyGPOID, gpmConstants.SearchOpEquals, gpmgmtObj.GPOId);
                GPMGPOCollection gpmGPOCollection = gpmDomain.SearchGPOs(gpmSearchCriteria);
                GPMResult results = null;
                // The guard prevents the 1-based indexer from throwing on an empty result.
                if (gpmGPOCollection.Count >= 1)
                {
                    GPMGPO gpmGPO = (GPMGPO)gpmGPOCollection[1];
                    Object progress = null;
                    Object cancel;

                     results = gpmGPO.GenerateReport(GPMReportType.repHTML, ref progress, out cancel);
                }
                if (results != null)
                {
                    strOutHtmlReport = (string)results.Result;
                }
            }
            catch (Exception)
            {
                throw;
            }

            return strOutHtmlReport;
        }
        #endregion

        /// <summary>
        /// method to delete backup GPO details.
        /// </summary>
        /// <param name="lstGPOS">object of type List(GPMGMT)(Class) that contains all the properties of GPO</param>
        /// <returns>always null</returns>
        public string DeleteBackupGPO(List<GPMGMT> lstGPOS)
        {
            // A failure anywhere stops the loop silently. Backups deleted before it stay deleted
            // and audited, and the caller gets null either way.
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMBackupDir gpmBackupDir = gpmObj.GetBackupDir(lstGPOS[0].BackupPath);
                int count;
                for (count = 0; count < lstGPOS.Count; count++)
                {
                    gpmBackupDir.GetBackup(lstGPOS[count].BackupID).Delete();
                    AuditManager.AuditObject(lstGPOS[count], DomainId, ActiveDirectoryConstants.ActionType.Delete, IUser);
                }
                
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// method to rename current gpo 
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <param name="NewName">Nmew name </param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage RenameGPO(GPMGMT gpmgmtObj, string NewName)
        {
            // Starts as Success with no code. The catch sets Code to "ERROR_MSG" with the
            // exception text.
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Success);
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);

                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();
                gpmSearchCriteria.Add(gpmConstants.SearchPropertyGPOID, gpmConstants.SearchOpEquals, gpmgmtObj.GPOId);
                GPMGPOCollection gpmGPOCollection = gpmDomain.SearchGPOs(gpmSearchCriteria);
                if (gpmGPOCollection.Count >= 1)
                {
                    GPMGPO gpmGPO = (GPMGPO)gpmGPOCollection[1];
                    // Assigning DisplayName writes the new name to the directory at once. No
                    // separate save call follows.
                    gpmGPO.DisplayName = NewName;
                    cmessage.Code = "";
                    AuditManager.AuditObject(gpmgmtObj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                }
            }
            catch (Exception ex)
            {
                cmessage.Code = "ERROR_MSG";
                cmessage.Description = ex.Message;
            }
            return cmessage;
        }

        /// <summary>
        /// method to get view gpo setings details
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage ViewSettings(GPMGMT gpmgmtObj)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Success);
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();
                gpmSearchCriteria.Add(gpmConstants.SearchPropertyGPOID, gpmConstants.SearchOpEquals, gpmgmtObj.GPOId);
                GPMGPOCollection gpmGPOCollection = gpmDomain.SearchGPOs(gpmSearchCriteria);
                if (gpmGPOCollection.Count >= 1)
                {
                    GPMGPO gpmGPO = (GPMGPO)gpmGPOCollection[1];
                    // Writes the HTML report to FilePathHtml, replacing any file already there.
                    // With no match, nothing is written and the message still reports success.
                    gpmGPO.GenerateReportToFile(GPMReportType.repHTML, gpmgmtObj.FilePathHtml);
                    cmessage.Code = "";
                }
            }
            catch (Exception ex)
            {
                cmessage.Code = "ERROR_MSG";
                cmessage.Description = ex.Message;
            }
            return cmessage;
        }

        /// <summary>
        /// method to get report of the current GPO in string format (HTML)
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <returns>STRING:contains the report in the formatted as HTML</returns>
        public string GetGPOReportHTML(GPMGMT gpmgmtObj)
        {
            // Returns "" on no match and on any error, so callers cannot tell the two apart.
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();
                gpmSearchCriteria.Add(gpmConstants.SearchPropertyGPOID, gpmConstants.SearchOpEquals, gpmgmtObj.GPOId);
                GPMGPOCollection gpmGPOCollection = gpmDomain.SearchGPOs(gpmSearchCriteria);
                if (gpmGPOCollection.Count >= 1)
                {
                    GPMGPO gpmGPO = (GPMGPO)gpmGPOCollection[1];
                    object progress = null;
                    object cancel = null;
                    GPMResult results = gpmGPO.GenerateReport(GPMReportType.repHTML, ref progress, out cancel);
                    // Result holds the report text as an object and is cast to string for HTML
                    // reports.
                    return (string)results.Result;
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// method to get the backup report as string format HTML
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <returns>STRING: contains the report of the backup formatted as HTML</returns>
        public string GetBackupReport(GPMGMT gpmgmtObj)
        {
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMBackupDir gpmBackupDir = gpmObj.GetBackupDir(gpmgmtObj.BackupPath);
                // The backup is located by BackupID inside BackupPath. No GPO search is needed for
                // a backup report.
                GPMBackup gpmBackup = gpmBackupDir.GetBackup(gpmgmtObj.BackupID);
                Object progress = null;
                Object cancel;
                GPMResult results = gpmBackup.GenerateReport(GPMReportType.repHTML, ref progress, out cancel);
                return (string)results.Result;
            }
            catch (Exception)
            {
            }

            return "";
        }

        #region GetBackupGPOs

        /// <summary>
        /// method to fetch the backup Gpos by GPOID and BackupPath
        /// </summary>
        /// <param name="GPOID">GPOID of type String</param>
        /// <param name="BackupPath">BackupPath of type String</param>
        /// <returns>List of GPO of type List(GpoBackup)</returns>
        public List<GPOBackup> GetBackupGPOs(string GPOID, string BackupPath)
        {
            List<GPOBackup> lstGPOBackup = new List<GPOBackup>();
            try
            {

                GPOBackup objGPOBackup = null;
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);

                GPMBackupDir gpmBackupDir = gpmObj.GetBackupDir(BackupPath);
                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();

                // The GPOID filter is added only for a non-empty id. Otherwise SearchBackups
                // returns every backup in the folder.
                if (GPOID != null && GPOID != "")
                {

                    gpmSearchCriteria.Add(GPMSearchProperty.gpoID, GPMSearchOperation.opEquals, GPOID);
                }

                GPMBackupCollection gpmBackupCollection = gpmBackupDir.SearchBackups(gpmSearchCriteria);
                foreach (GPMBackup gpmBackup in gpmBackupCollection)
                {
                    // The comparison upper-cases both sides so GUID letter case does not matter.
                    // Backups of other GPOs are skipped even if the search returned them; an empty
                    // id keeps all.
                    if (string.IsNullOrEmpty(GPOID) || gpmBackup.GPOID.ToUpper() == GPOID.ToUpper())
                    
                    {
                        objGPOBackup = new GPOBackup();
                        objGPOBackup.ID = gpmBackup.ID;
                        objGPOBackup.Name = gpmBackup.GPODisplayName;
                        // Timestamp is turned into text with the current culture's format.
                        objGPOBackup.TimeStamp = gpmBackup.Timestamp.ToString();
                        objGPOBackup.Description = gpmBackup.Comment;
                        objGPOBackup.Domain = gpmBackup.GPODomain;
                        objGPOBackup.GPOID = gpmBackup.GPOID;
                        lstGPOBackup.Add(objGPOBackup);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return lstGPOBackup;
        }

        #endregion

        /// <summary>
        /// method to backup a group policy
        /// </summary>
        /// <param name="lstGPMGMT">object of type List(GPMGMT)(Class) that contains all the properties of GPO</param>
        /// <param name="isAuditRequired">Decides whether user wants to audit the operation or not</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage BackUpGPO(List<GPMGMT> lstGPMGMT, bool isAuditRequired = true)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Warning);
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
           
            try
            {
                GPM gpm = new GPM();
                GPMConstants gpmConstants = gpm.GetConstants();
                // Each item gets its own search criteria, because criteria added to one object
                // would accumulate across items.
                GPMDomain domain = null;
                GPMSearchCriteria gpmSearchCriteria = null;
                GPMGPOCollection ResGPOCollection = null;
                domain = gpm.GetDomain(DomainName, "", gpmConstants.UseAnyDC);


                foreach (GPMGMT gm in lstGPMGMT)
                {
                    gpmSearchCriteria = gpm.CreateSearchCriteria();
                    gpmSearchCriteria.Add(GPMSearchProperty.gpoID, GPMSearchOperation.opEquals, gm.GPOId);
                    ResGPOCollection = domain.SearchGPOs(gpmSearchCriteria);

                    // An inner try per GPO means one failed backup does not stop the rest. Each
                    // outcome adds exactly one message.
                    foreach (GPMGPO gpo in ResGPOCollection)
                    {
                        try
                        {
                            // Backup needs the target folder to exist. CreateDirectory does
                            // nothing if it is already there and creates missing parent folders.
                            System.IO.Directory.CreateDirectory(gm.BackupPath);
                            object progress = null;
                            object cancel = null;
                            gpo.Backup(gm.BackupPath, gm.Description, ref progress, out cancel);
                            messages.Add(ADOperationValidator.ParseTortatiaMessage(gpo.DisplayName, ActiveDirectoryConstants.ADOperation.Backup));

                            // Callers that back up as part of a larger operation pass false to
                            // avoid a second audit entry.
                            if (isAuditRequired)
                            {
                                AuditManager.AuditObject(gm, DomainId, ActiveDirectoryConstants.ActionType.Backup, IUser);
                            }
                        }
                        catch (Exception ex)
                        {
                            cmessage = ADOperationValidator.ProcessException(ex, gpo.DisplayName);
                            messages.Add(cmessage);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cmessage = ADOperationValidator.ProcessException(ex, "GPO");
                messages.Add(cmessage);

            }
            // More than one input item gives a combined bulk message. With one item, the first
            // message is returned, or the initial warning if the GPO id matched nothing.
            if (lstGPMGMT.Count > 1)
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("GPOs", messages, ActiveDirectoryConstants.ADOperation.BulkBackup);
            else
                return messages.Count > 0 ? messages[0] : cmessage;
        }

        /// <summary>
        /// method to delete the backup
        /// </summary>
        /// <param name="lstGPMGMT">object of type List(GPMGMT)(Class) that contains all the properties of GPO</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage DeleteBackups(List<GPMGMT> lstGPMGMT)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Warning);
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                // All backups are resolved against the first item's folder. With an empty list
                // this index throws, the outer catch adds that message, and messages[0] is
                // returned.
                GPMBackupDir gpmBackupDir = gpmObj.GetBackupDir(lstGPMGMT[0].BackupPath);
                foreach (GPMGMT gpmgmt in lstGPMGMT)
                {
                    try
                    {
                        // Deletes by BackupID. Each item has its own try,
                        // so the remaining deletions still run after a failure.
                        gpmBackupDir.GetBackup(gpmgmt.BackupID).Delete();
                        // The label joins GPO name and backup id, for example "Policy-{…}", for
                        // the per-item or bulk result.
                        messages.Add(ADOperationValidator.ParseTortatiaMessage(gpmgmt.GPOName + "-" + gpmgmt.BackupID, ActiveDirectoryConstants.ADOperation.Delete));
                        AuditManager.AuditObject(gpmgmt, DomainId, ActiveDirectoryConstants.ActionType.Delete, IUser);
                    }
                    catch (Exception ex)
                    {
                        cmessage = ADOperationValidator.ProcessException(ex, gpmgmt.BackupID);
                        messages.Add(cmessage);
                    }
                }
            }
            catch (Exception ex)
            {
                cmessage = ADOperationValidator.ProcessException(ex, "Gpo");
                messages.Add(cmessage);
            }

            if (lstGPMGMT.Count > 1)
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("GPOs", messages, ActiveDirectoryConstants.ADOperation.BulkDelete);
            else
                return messages[0];
        }

        /// <summary>
        /// method to apply  a new security filter to the current gpo
        /// </summary>
        /// <param name="GpoObj">object of type GPO (Class) that contains all the properties of GPO</param>
        /// <param name="selectedDN">DN to which the group policy is to be applied</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage ApplySecurityFilter(GPO GpoObj, string selectedDN)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Success);
            String strMessage = string.Empty;
            try
            {
                EntryPathBuilder stb = new EntryPathBuilder();
                // Substring(3) drops the leading "CN=", which AddAttribute puts back, so the entry
                // path is the selected DN itself. A DN shorter than three characters throws.
                stb.AddAttribute("CN", FilterOperator.Equal, selectedDN.Substring(3));
                string strSelectedObjectType = string.Empty;
                using (ActiveDirectoryAccess directoryAccess = new ActiveDirectoryAccess(DomainId, stb, false, IUser))
                {
                    try
                    {

                        // The objectSID bytes are turned into a "DOMAIN\name" account, which is
                        // the trustee format CreatePermission accepts. If the lookup fails, the
                        // inner catch keeps the DN as passed in and the object type stays empty.
                        selectedDN = new SecurityIdentifier((byte[])directoryAccess.DirectoryEntry.Properties["objectSID"].Value, 0).Translate(typeof(NTAccount)).Value;
                        strSelectedObjectType = directoryAccess.DirectoryEntry.SchemaClassName;

                    }
                    catch (Exception)
                    {


                    }
                }


                GPM gmpm = new GPM();
                GPMConstants gmpmConstants = gmpm.GetConstants();
                GPMDomain gmpmDomain = gmpm.GetDomain(DomainName, "", gmpmConstants.UseAnyDC);
                // permGPOApply grants the apply right. The false argument marks the permission as
                // not inheritable.
                GPMPermission gmpmPermission = gmpm.CreatePermission(selectedDN, GPMPermissionType.permGPOApply, false);
                GPMSearchCriteria gmpmSearchCriteria = gmpm.CreateSearchCriteria();
                gmpmSearchCriteria.Add(GPMSearchProperty.gpoID, GPMSearchOperation.opEquals, GpoObj.GPOID);
                GPMGPOCollection gmpmGPOCollection = gmpmDomain.SearchGPOs(gmpmSearchCriteria);
                // The search is on the GUID, so [1] (1-based) is the target GPO. If there is no
                // match, this throws into the outer catch.
                GPMGPO gmpmGPO = (GPMGPO)gmpmGPOCollection[1];
                GPMSecurityInfo gmpmSecurityInfo = gmpmGPO.GetSecurityInfo();
                gmpmSecurityInfo.Add(gmpmPermission);
                // Add changes only the local copy of the security info. The GPO is updated only
                // when SetSecurityInfo writes it back.
                gmpmGPO.SetSecurityInfo(gmpmSecurityInfo);

                strMessage = "OBJECT_UPDATED_SUCCESSFULLY_MSG";
                cmessage = MessageBuilder.CreateMessage(strMessage, new List<string> { GpoObj.DisplayName }, AppConstants.TortatiaMessageType.Success);
                // AppliedObject records the resolved account and class, for example "DOMAIN\Sales
                // (group)", or the raw DN with "()" if resolution failed.
                AuditManager.AuditObject(new GroupPolicyObject { GPOName = GpoObj.DisplayName, AppliedObject = selectedDN + "  (" + strSelectedObjectType + ")", GPOID = GpoObj.GPOID }, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
            }
            catch (Exception ex)
            {
                cmessage = ADOperationValidator.ProcessException(ex, GpoObj.DisplayName);
            }
            return cmessage;

        }

        /// <summary>
        /// method to GetRSOPData
        /// </summary>
        /// <param name="rsopObj">object of type RSOP (Class) that contains all the properties of RSOP</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage GetRSOPData(RSOP rsopObj)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Success);
            String strMessage = string.Empty;
            try
            {
                GPMConstants gmpmConstants = null;
                GPMRSOP gmpmRSOP = null;

                GPM gmpm = new GPM();
                gmpmConstants = gmpm.GetConstants();
                GPMDomain gmpmDomain = gmpm.GetDomain(DomainName, "", gmpmConstants.UseAnyDC);

                if (rsopObj.Mode == RSoPMode.Planning)
                {
                    // Planning mode simulates policy for a computer and user placed in given
                    // containers. It queries a domain controller, not a live machine.
                    gmpmRSOP = gmpm.GetRSOP(gmpmConstants.RSOPModePlanning, "", 0);
                    if (rsopObj.ComputerName == "")
                    {
                        gmpmRSOP.PlanningFlags = gmpmConstants.RsopLoggingNoComputer;
                    }
                    else
                    {
                        // Prefixes the first label of the domain name: domain "corp.local" and
                        // computer "PC01" give "corp\PC01".
                        string ComputerName = ValidValuesFinder.GetFriendlyDomainName(this.DomainId).Split(new Char[] { '.' })[0] + "\\" + rsopObj.ComputerName;
                        gmpmRSOP.PlanningComputer = ComputerName;
                    }
                    if (rsopObj.UserName != "")
                    {
                        gmpmRSOP.PlanningUser = ValidValuesFinder.GetFriendlyDomainName(this.DomainId).Split(new Char[] { '.' })[0] + "\\" + rsopObj.UserName;
                    }
                    if (rsopObj.ComputerName != "")
                    {
                        // The computer container comes from ComputerDN and is set only when a
                        // computer name was given.
                        gmpmRSOP.PlanningComputerSOM = rsopObj.ComputerDN;
                    }

                    ActiveDirectoyWMIAccess axs = new ActiveDirectoyWMIAccess(this.DomainId);
                    axs.GetConnectionOptions();
                    // GetConnectionOptions must run first so that axs.Server is filled before it
                    // is read as the planning domain controller.
                    gmpmRSOP.PlanningDomainController = axs.Server;

                    // CreateQueryResults must run before the report, because GenerateReportToFile
                    // reports on the stored query results.
                    gmpmRSOP.CreateQueryResults();
                    gmpmRSOP.GenerateReportToFile(GPMReportType.repHTML, rsopObj.FilePath);
                }
                else
                {
                    // Logging mode reads policy already applied on a real computer and user.
                    gmpmRSOP = gmpm.GetRSOP(gmpmConstants.RSOPModeLogging, "", 0);

                    if (rsopObj.ComputerName == "")
                    {
                        gmpmRSOP.LoggingFlags = gmpmConstants.RsopLoggingNoComputer;
                    }
                    else
                    {
                        // Logging takes the bare computer and user names with no domain prefix,
                        // unlike planning.
                        gmpmRSOP.LoggingComputer = rsopObj.ComputerName;
                    }
                    if (rsopObj.UserName == "")
                    {
                        // This assignment replaces LoggingFlags. When both names are empty, only
                        // the no-user flag remains.
                        gmpmRSOP.LoggingFlags = gmpmConstants.RsopLoggingNoUser;
                    }
                    else
                    {
                        gmpmRSOP.LoggingUser = rsopObj.UserName;
                    }
                    gmpmRSOP.CreateQueryResults();
                    gmpmRSOP.GenerateReportToFile(GPMReportType.repHTML, rsopObj.FilePath);
                }
                strMessage = "OBJECT_UPDATED_SUCCESSFULLY_MSG";
                // Success and failure messages are both keyed by UserName, which may be empty.
                cmessage = MessageBuilder.CreateMessage(strMessage, new List<string> { rsopObj.UserName }, AppConstants.TortatiaMessageType.Success);

            }
            catch (Exception ex)
            {
                cmessage = ADOperationValidator.ProcessException(ex, rsopObj.UserName);
            }
            return cmessage;
        }

        /// <summary>
        /// method to copy the contents of one gpo to another
        /// </summary>
        /// <param name="gpmgmtObj">object of type GPMGMT (Class) that contains all the properties of GPO</param>
        /// <param name="newName">the name of the duplicate gpo</param>
        /// <returns>TortatiaMessage with the status of operation performed.</returns>
        public TortatiaMessage CopyGPO(GPMGMT gpmgmtObj, string newName)
        {
            TortatiaMessage cmessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Warning);
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            int countGPOs = 0;
            try
            {
                GPM gpmObj = new GPM();
                GPMConstants gpmConstants = gpmObj.GetConstants();
                GPMDomain gpmDomain = gpmObj.GetDomain(DomainName, "", gpmConstants.UseAnyDC);
                GPMSearchCriteria gpmSearchCriteria = gpmObj.CreateSearchCriteria();
                gpmSearchCriteria.Add(GPMSearchProperty.gpoID, GPMSearchOperation.opEquals, gpmgmtObj.GPOId);
                GPMGPOCollection gpmGPOCollection = gpmDomain.SearchGPOs(gpmSearchCriteria);
                foreach (GPMGPO gpmgpo in gpmGPOCollection)
                {
                    try
                    {
                        Object cancel = null;
                        // newName is passed in this by-ref argument of CopyTo and becomes the
                        // copy's display name.
                        Object newDisplayName = newName;
                        Object migrationTable = null;
                        Object progress = null;
                        // CopyTo with flags 0 creates the copy in the same domain.
                        gpmgpo.CopyTo(0, gpmDomain, ref newDisplayName, ref migrationTable, ref progress, out cancel);
                        messages.Add(ADOperationValidator.ParseTortatiaMessage(gpmgpo.DisplayName, ActiveDirectoryConstants.ADOperation.Update));
                        countGPOs++;
                        // The copy's name is put on the input object so the audit entry records
                        // the created GPO, not the source.
                        gpmgmtObj.DispalyName = newName;
                        AuditManager.AuditObject(gpmgmtObj, DomainId, ActiveDirectoryConstants.ActionType.Create, IUser);

                    }
                    catch (Exception ex)
                    {
                        cmessage = ADOperationValidator.ProcessException(ex, gpmgpo.DisplayName);
                        messages.Add(cmessage);
                    }
                }
            }
            catch (Exception ex)
            {
                cmessage = ADOperationValidator.ProcessException(ex, "Gpo");
                messages.Add(cmessage);
            }
            // The bulk summary is used only when more than one copy succeeded. Otherwise the first
            // message is returned, or the initial warning if nothing matched.
            if (countGPOs > 1)
                return ADOperationValidator.ParseTortatiaMessageForBulkOperation("GPOs", messages, ActiveDirectoryConstants.ADOperation.BulkUpdate);
            else
                return messages.Count > 0 ? messages[0] : cmessage;
        }

        #endregion
    }
}
