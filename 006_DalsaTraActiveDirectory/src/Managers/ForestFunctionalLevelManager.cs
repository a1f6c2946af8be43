/*
 * Reads and writes the forest's functional level, held in the msDS-Behavior-Version attribute of
 * the directory entry that an EntryPathBuilder locates. The constructor stores the domain id and
 * user that both methods pass to ActiveDirectoryAccess, and each method opens and disposes its own
 * connection. Reading turns any failure into 0, while writing audits the change and reports
 * success or failure through a TortatiaMessage.
 */
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using System;
namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// ForestFunctionalLevelManager class for the Forestfunctionallevelmanager 
    /// </summary>
    public class ForestFunctionalLevelManager : BaseManager
    {
        /// <summary>
        /// TortatiaMessage
        /// </summary>
        private TortatiaMessage cMessage = MessageBuilder.CreateMessage(null, null, null);

        /// <summary>
        /// constructor for ForestFunctionalLevelManager 
        /// </summary>
        public ForestFunctionalLevelManager(int domainId, DalsaTra.Entities.IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        /// <summary>
        /// This methods is use to get the FunctionalLevel of the Forest 
        /// </summary>
        /// <param name="entryPath"></param>
        /// <param name="iUser"></param>
        /// <returns>int</returns>
        public int GetForestFunctionLevel(EntryPathBuilder entryPath, DalsaTra.Entities.IUser iUser)
        {
            // 0 is the result both for an empty attribute and for any exception thrown in the
            // block below.
            int returnFuctionlLevel = 0;
            try
            {
                using (ActiveDirectoryAccess directoryAccess = new ActiveDirectoryAccess(DomainId, entryPath, iUser))
                {
                    // The attribute is read twice: an empty string gives 0 and any other text goes
                    // through Convert.ToInt32, while a null value or non-numeric text throws and
                    // the catch swallows it, also leaving 0.
                    returnFuctionlLevel = string.IsNullOrEmpty(directoryAccess.DirectoryEntry.Properties["msDS-Behavior-Version"].Value.ToString()) ? 0 : Convert.ToInt32(directoryAccess.DirectoryEntry.Properties["msDS-Behavior-Version"].Value.ToString());
                }

            }
            catch (Exception Ex)
            {
                
            }
            return returnFuctionlLevel;
        }
        /// <summary>
        /// This Method is use for Setting Forest Level 
        /// </summary>
        /// <param name="entryPath"></param>
        /// <param name="FunctionalLevelToSet"></param>
        /// <param name="iUser"></param>
        /// <returns></returns>
        public TortatiaMessage SetForestFunctionLevel(EntryPathBuilder entryPath, ForestFunLevel FunctionalLevelToSet, DalsaTra.Entities.IUser iUser)
        {
            using (ActiveDirectoryAccess objDirectoryAccess = new ActiveDirectoryAccess(DomainId, entryPath, iUser))
            {
                try
                {
                    // Only MmsDSBehaviorVersion of the passed object is written, under the same
                    // attribute name the read uses.
                    objDirectoryAccess.SetObjectProperties(new System.Collections.Generic.Dictionary<string, object> { { "msDS-Behavior-Version", FunctionalLevelToSet.MmsDSBehaviorVersion } });
                    // Auditing runs only after the write returns without throwing, so a failed
                    // change is never audited.
                    AuditManager.AuditObject<ForestFunLevel>(FunctionalLevelToSet, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                    cMessage.Code = "MODIFY_SUCCESS_MSG";
                }
                catch (Exception ex)
                {
                    // This replaces the instance's message field, so the returned object is
                    // whichever message this call produced last.
                    cMessage = ADOperationValidator.ProcessException(ex, "Function Level");
                }
            }
            return cMessage;
        }
    }
}
