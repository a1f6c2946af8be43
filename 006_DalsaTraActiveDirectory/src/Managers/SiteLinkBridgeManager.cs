/*
 * Manages site link bridges for a domain. One method creates a siteLinkBridge object under an
 * inter-site transport container in the configuration partition. The other writes the bridge's
 * site list into the Netlogon SiteCoverage registry value of the domain's first controller through
 * the WMI StdRegProv class. Both use the DomainId and IUser set by the constructor, audit the
 * object only after the directory or registry write succeeds, and turn any exception into a
 * TortatiaMessage instead of throwing.
 */
using System;
using System.DirectoryServices;
using System.Management;
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using DalsaTra.ActiveDirectory.Utils;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// SiteLinkBridgeManager class 
    /// </summary>
    public class SiteLinkBridgeManager : BaseManager
    {
        /// <summary>
        /// Registry root key HKEY_LOCAL_MACHINE for StdRegProv
        /// </summary>
        private const uint HKEY_LOCAL_MACHINE = 0x80000002;

        /// <summary>
        /// TortatiaMessage
        /// </summary>
        private TortatiaMessage cMessage = MessageBuilder.CreateMessage(null, null, null);

        /// <summary>
        /// SiteLinkBridgeManager Constructor
        /// </summary>
        /// <param name="domainId">DomainId </param>
        /// <param name="iUser">the user</param>
        public SiteLinkBridgeManager(int domainId, DalsaTra.Entities.IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        /// <summary>
        /// This method Create SiteLinkManager
        /// </summary>
        /// <param name="siteLinkObj">siteLinkBridge object</param>
        /// <returns>TortatiaMessage</returns>
        public TortatiaMessage CreateSiteLinkManager(SiteLinkBridge siteLinkObj)
        {
            TortatiaMessage tortatiaMsg = null;
            try
            {
                EntryPathBuilder entryPath = new EntryPathBuilder();
                // Containers are added from the innermost outward: the transport folder named by
                // the object, then Inter-Site Transports, Sites and Configuration.
                entryPath.AddAttribute("CN", FilterOperator.Equal, siteLinkObj.Folder);
                entryPath.AddAttribute("CN", FilterOperator.Equal, "Inter-Site Transports");
                entryPath.AddAttribute("CN", FilterOperator.Equal, "Sites");
                entryPath.AddAttribute("CN", FilterOperator.Equal, "Configuration");
                // The name is copied into cn before the write so that the audited object carries
                // the same name as the new entry.
                siteLinkObj.cn = siteLinkObj.SiteLinkBridgeName;
                using (ActiveDirectoryAccess directoryAccess = new ActiveDirectoryAccess(DomainId, entryPath, true, IUser))
                {
                    // This swaps the wrapper's entry for the new child, so the property writes and
                    // CommitChanges below act on the bridge, not on the transport container.
                    directoryAccess.DirectoryEntry = directoryAccess.DirectoryEntry.Children.Add("CN=" + siteLinkObj.SiteLinkBridgeName, "siteLinkBridge");
                    directoryAccess.DirectoryEntry.Properties["siteLinkList"].Value = siteLinkObj.SiteLinkList;
                    // A blank or whitespace description is skipped, leaving the attribute unset
                    // rather than written empty.
                    if (!string.IsNullOrWhiteSpace(siteLinkObj.Description))
                    {
                        directoryAccess.DirectoryEntry.Properties["description"].Value = siteLinkObj.Description;

                    }
                    // Nothing reaches the directory until this commit; if it throws, the catch
                    // reports the error and no audit entry is made.
                    directoryAccess.DirectoryEntry.CommitChanges();
                    //Auditing
                    AuditManager.AuditObject<SiteLinkBridge>(siteLinkObj, DomainId, ActiveDirectoryConstants.ActionType.Create, IUser);
                    tortatiaMsg = ADOperationValidator.ParseTortatiaMessage(siteLinkObj, siteLinkObj.SiteLinkBridgeName, ActiveDirectoryConstants.ADOperation.Create);
                }
            }
            catch (Exception ex)
            {
                tortatiaMsg = ADOperationValidator.ProcessException(ex, siteLinkObj.SiteLinkBridgeName);
            }
            return tortatiaMsg;

        }
        /// <summary>
        /// Configures the domain controller to cover the given sites
        /// </summary>
        /// <param name="siteobj"></param>
        /// <returns>Tortatia Message</returns>
        public TortatiaMessage CreateControltoCoverSite(SiteLinkBridge siteobj)
        {
            TortatiaMessage tortatiaMessage = null;
            string Description = string.Empty;
            try
            {
                ActiveDirectoyWMIAccess ADConnector = new ActiveDirectoyWMIAccess(DomainId);

                ConnectionOptions connectionOptions = ADConnector.GetConnectionOptions();

                // Only the first domain controller listed for the domain is configured; an empty
                // list throws and ends in the catch.
                string strComputerTar = ADConnector.Domain.DomainControllers[0].DomainControllerName;

                ManagementScope scope;

                // WMI rejects explicit credentials on a local connection, so when this machine is
                // the target controller the scope is built without the connection options.
                if (Environment.MachineName.ToLower() == strComputerTar.ToLower())
                {

                    scope = new ManagementScope("//" + strComputerTar + "/root/default");
                }

                else
                {
                    scope = new ManagementScope("//" + strComputerTar + "/root/default", connectionOptions);

                }

                ManagementClass registry = new ManagementClass(scope, new ManagementPath("StdRegProv"), null);
                ManagementBaseObject methodResults;
                ManagementBaseObject inputMethodParams = registry.GetMethodParameters("SetMultiStringValue");
                inputMethodParams["hDefKey"] = HKEY_LOCAL_MACHINE;

                inputMethodParams["sSubKeyName"] = "SYSTEM\\CurrentControlSet\\Services\\Netlogon\\Parameters";
                inputMethodParams["sValueName"] = "SiteCoverage";
                inputMethodParams["sValue"] = siteobj.SiteLinkList;
                // SetMultiStringValue writes SiteLinkList as the multi-string SiteCoverage value
                // under the Netlogon Parameters key.
                methodResults = registry.InvokeMethod("SetMultiStringValue", inputMethodParams, null);

                // StdRegProv reports success with a return value of 0; only then is the change
                // audited, and any positive value yields an error message.
                if (Convert.ToInt32(methodResults["ReturnValue"]) <= 0)
                {
                    AuditManager.AuditObject<SiteLinkBridge>(siteobj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                    tortatiaMessage = ADOperationValidator.ParseTortatiaMessage(" DomainController Configured To Cover Sites", ActiveDirectoryConstants.ADOperation.Update);
                }
                else
                {
                    tortatiaMessage = ADOperationValidator.ParseTortatiaMessage("No DomainController Configured To Cover Sites", ActiveDirectoryConstants.ADOperation.Update);
                    tortatiaMessage.IsError = true;
                }

            }
            catch (Exception Ex)
            {
                // On failure the exception is logged and its text is the description.
                if (tortatiaMessage == null)
                {
                    // The message is still null unless the exception came after it was built, so
                    // only in that case is one made from the exception; either way its description
                    // then becomes the exception text.
                    tortatiaMessage = ADOperationValidator.ProcessException(Ex, "DomainController");
                }
                Description = Ex.Message;
                tortatiaMessage.Description = Description;
            }

            return tortatiaMessage;

        }

    }
}
