/*
 * Runs mailbox and other Exchange-related Active Directory operations for one domain, acting
 * through a copy of the caller with impersonation switched on. The constructor stores the domain
 * id and that impersonated copy, and most operations open ActiveDirectoryAccess scopes with them.
 * Mailbox operations first call GetExchangeServerVersion, which reads an Exchange server serial
 * number through the domain's controllers. They then pass the resulting version label to
 * ExchangeSereverManager.ExchangeServer, whose IExchangeServer does the actual work. Outcomes
 * become TortatiaMessage objects, and several methods write them into the shared cMessage field,
 * so that field carries state from one call to the next on the same instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Management.Automation;
using System.Text.RegularExpressions;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Objects.Audit;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using DalsaTra.Utils;
using DalsaTra.Persistance;
using SoldeVik.Logger;
using User = DalsaTra.ActiveDirectory.Objects.User;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// DomainId and IUser are not declared here; the constructor assigns them, and the instance
    /// operations read them for every directory connection they open.
    /// </summary>
    public class ExchangeManager : BaseManager
    {
        /// <summary>
        /// Backing field for the lazily created ResultMapper property; only GetReport uses the
        /// mapper.
        /// </summary>
        ReportObjectResultMapper _resultMapper;

        /// <summary>
        /// Shared message slot that starts as a success message with no code or parameters.
        /// CreateMailbox, DeleteMailbox, MoveMailbox, UpdateExchCustomAttributes,
        /// CreateQueryBasedGroup and ForceExchangeToDC overwrite it, and UpdateExchCustomAttributes
        /// and ForceExchangeToDC return it directly.
        /// </summary>
        private TortatiaMessage cMessage = MessageBuilder.CreateMessage(null, null, null, AppConstants.TortatiaMessageType.Success);

        /// <summary>
        /// The caller's user object is never stored; only the impersonation-enabled copy built by
        /// GetImpersonatedUser is kept, so later operations bind with that copy.
        /// </summary>
        public ExchangeManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = GetImpersonatedUser(iUser);
        }

        /// <summary>
        /// Builds a new DalsaTra.Entities.User with ImpersonationEnabled set to true and copies the
        /// identity, credential, domain, permission and role members across, leaving the caller's
        /// object unchanged. It is static so that the static GetExchDomainDetails can build the
        /// same kind of copy without an instance.
        /// </summary>
        private static IUser GetImpersonatedUser(IUser _iUser)
        {
            IUser iUser = new DalsaTra.Entities.User();
            iUser.ImpersonationEnabled = true;
            iUser.IsSuperAdmin = _iUser.IsSuperAdmin;
            iUser.Password = _iUser.Password;
            iUser.UserDomainControlId = _iUser.UserDomainControlId;
            iUser.UserDomainId = _iUser.UserDomainId;
            iUser.UserDomainName = _iUser.UserDomainName;
            iUser.UserGuid = _iUser.UserGuid;
            iUser.UserId = _iUser.UserId;
            iUser.UserName = _iUser.UserName;
            iUser.UserPermissionDomains = _iUser.UserPermissionDomains;
            iUser.UserPermissionOUs = _iUser.UserPermissionOUs;
            iUser.UserRoles = _iUser.UserRoles;
            iUser.WorkflowRoleType = _iUser.WorkflowRoleType;

            return iUser;
        }

        /// <summary>
        /// Searches the container addressed by the three CN parts for objects of class
        /// msExchOrganizationContainer and returns each match's Name. A failure while connecting or
        /// searching is logged and returns whatever names were gathered, possibly an empty list.
        /// </summary>
        public List<string> ExchngOrganizations()
        {
            var exchngOrganizations = new List<string>();

            DirectorySearcher dSearcher = null;
            SearchResultCollection src = null;
            try
            {
                var entryPathBuilder = new EntryPathBuilder();
                // ExchngOrganizationDistinguishedName builds the same three-part path, so both
                // methods search the same container.
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Microsoft Exchange");
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Services");
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");

                using (var directoryAccess = new ActiveDirectoryAccess(DomainId, entryPathBuilder, true, IUser))
                {
                    dSearcher = new DirectorySearcher(directoryAccess.DirectoryEntry);
                    dSearcher.Filter = "(objectclass=msExchOrganizationContainer)";
                    src = dSearcher.FindAll();

                    foreach (SearchResult sr in src)
                    {
                        try
                        {
                            // If a result has no Name value, Value is null and ToString throws;
                            // the inner catch drops that one result and the loop goes on.
                            exchngOrganizations.Add(sr.GetDirectoryEntry().Properties["Name"].Value.ToString());
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                // Runs on success and failure alike, disposing the result collection before the
                // searcher that produced it.
                if (src != null)
                { src.Dispose(); }
                if (dSearcher != null)
                { dSearcher.Dispose(); }

                // The first collection queues unreachable directory objects for finalization, the
                // wait lets those finalizers run, and the second collection reclaims what they
                // released.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return exchngOrganizations;
        }

        /// <summary>
        /// Same search as ExchngOrganizations, but it returns a distinguished name instead of a
        /// list. The result is an empty string when nothing matches or when the search fails.
        /// </summary>
        public string ExchngOrganizationDistinguishedName()
        {
            string exchngOrganizationDistinguishedName = string.Empty;

            DirectorySearcher dSearcher = null;
            SearchResultCollection src = null;

            try
            {
                var entryPathBuilder = new EntryPathBuilder();
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Microsoft Exchange");
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Services");
                entryPathBuilder.AddAttribute("CN", FilterOperator.Equal, "Configuration");

                using (var directoryAccess = new ActiveDirectoryAccess(DomainId, entryPathBuilder, true, IUser))
                {
                    dSearcher = new DirectorySearcher(directoryAccess.DirectoryEntry);
                    dSearcher.Filter = "(objectclass=msExchOrganizationContainer)";
                    src = dSearcher.FindAll();

                    foreach (SearchResult sr in src)
                    {
                        try
                        {
                            // Each match overwrites the variable, so with two organization
                            // containers the second one's distinguishedName is returned.
                            exchngOrganizationDistinguishedName = sr.GetDirectoryEntry().Properties["distinguishedName"].Value.ToString();
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                if (src != null)
                { src.Dispose(); }
                if (dSearcher != null)
                { dSearcher.Dispose(); }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return exchngOrganizationDistinguishedName;
        }

        /// <summary>
        /// Creates the mapper on first read and then keeps reusing it, so the MappedProperties
        /// assigned by one GetReport call stay on it until the next call replaces them.
        /// </summary>
        private ReportObjectResultMapper ResultMapper
        {
            get
            {
                if (_resultMapper == null)
                {
                    _resultMapper = new ReportObjectResultMapper();
                }

                return _resultMapper;
            }

            set { _resultMapper = value; }
        }

        /// <summary>
        /// Creates a mailbox for each user in the store named by MailboxStore, auditing every
        /// success. It returns one combined bulk message for several users, or the single message
        /// for one user.
        /// </summary>
        public TortatiaMessage CreateMailbox(List<User> UserObjects, string MailboxStore)
        {
            var messages = new List<TortatiaMessage>();

            EntryPathBuilder entryPath = new EntryPathBuilder();
            string messageCode = string.Empty;
            List<string> messageParams = null;

            // Substring(3) drops the first three characters, so "CN=Store1" becomes "Store1". This
            // line runs before any try, so a string shorter than three characters throws
            // ArgumentOutOfRangeException straight to the caller.
            entryPath.AddAttribute("CN", FilterOperator.Equal, MailboxStore.Substring(3));

            using (var directoryAccess = new ActiveDirectoryAccess(DomainId, entryPath,false, IUser))
            {
                try
                {
                    // The version and the server implementation are resolved once per call and
                    // shared by every user in the loop.
                    string ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                    IExchangeServer _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);

                    foreach (var obj in UserObjects)
                    {
                        // A fresh list for each user keeps one user's error text out of the next
                        // user's message.
                        messageParams = new List<string>();
                        // This using sits outside the inner try, so a failure opening one user's
                        // entry reaches the outer catch and ends the loop for the remaining users.
                        using (var objDirAccess = new ActiveDirectoryAccess(DomainId, obj.Guid.ToString(), IUser))
                        {
                            try
                            {
                                // The order is store, server, friendly domain name, alias;
                                // CreateMailBox reads these by position. The store value here
                                // comes from the user's own ExchGeneral, while directoryAccess was
                                // built from the MailboxStore argument.
                                string[] parms = { obj.ExchGeneral.MailboxStore, obj.ExchGeneral.MailboxServer, ValidValuesFinder.GetFriendlyDomainName(DomainId), obj.ExchGeneral.MailAlias };
                                string result = _exchServer.CreateMailBox(objDirAccess.DirectoryEntry, parms, directoryAccess.DirectoryEntry, obj.ExchGeneral.ShowInAddressBook);

                                // Only the exact text "Success" counts as success; any other
                                // returned text becomes the parameter of an error message.
                                if (result == "Success")
                                {
                                    // The user is audited as an update only after the server call
                                    // reports success.
                                    AuditManager.AuditObject<User>(obj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    messages.Add(ADOperationValidator.ParseTortatiaMessage(obj.UserName + "  Mailbox", ActiveDirectoryConstants.ADOperation.Create));
                                }
                                else
                                {
                                    messageCode = "OBJECT_OPERATION_REQ_ERR_MSG";
                                    messageParams.Add(result);
                                    cMessage = MessageBuilder.CreateMessage(messageCode, messageParams, AppConstants.TortatiaMessageType.Error);
                                    cMessage.IsError = true;
                                    messages.Add(cMessage);

                                }
                            }
                            catch (Exception ex)
                            {
                                // An exception for one user is recorded under that user's name,
                                // and the loop moves on to the next user.
                                cMessage = ADOperationValidator.ProcessException(ex, obj.UserName);
                                messages.Add(cMessage);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Reached when version lookup, server resolution or opening an entry fails,
                    // and it adds one message labelled "Mailbox".
                    cMessage = ADOperationValidator.ProcessException(ex, "Mailbox");
                    messages.Add(cMessage);
                }
            }

            // For example, three users with two successes produce a bulk message built from all
            // three entries. For a single user, the first message is returned, which is that
            // user's result or the outer failure.
            return UserObjects.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Mailbox", messages, ActiveDirectoryConstants.ADOperation.BulkCreate) : messages[0];
        }

        /// <summary>
        /// Deletes each user's mailbox through the resolved server implementation and audits each
        /// success as a Delete, combining results the same way CreateMailbox does.
        /// </summary>
        public TortatiaMessage DeleteMailbox(List<User> UserObjects)
        {
            string result = string.Empty;

            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            string messageCode = string.Empty;
            List<string> messageParams = null;

            try
            {
                string ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                IExchangeServer _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);

                foreach (var obj in UserObjects)
                {
                    try
                    {
                        // The entry is opened inside the per-user try, so a user whose Guid cannot
                        // be bound gets its own error message and the loop continues.
                        using (var directoryAccess = new ActiveDirectoryAccess(DomainId, obj.Guid.ToString(), IUser))
                        {
                            result = _exchServer.DeleteMailBox(directoryAccess.DirectoryEntry);

                            if (result == "Success")
                            {
                                AuditManager.AuditObject<User>(obj, DomainId, ActiveDirectoryConstants.ActionType.Delete, IUser);
                                messages.Add(ADOperationValidator.ParseTortatiaMessage(obj.UserName + "  Mailbox", ActiveDirectoryConstants.ADOperation.Delete));
                            }
                            else
                            {
                                messageParams = new List<string>();
                                messageCode = "OBJECT_OPERATION_REQ_ERR_MSG";
                                // Unlike CreateMailbox, the error parameter starts with the user
                                // name, so the bulk summary shows which user failed.
                                messageParams.Add(obj.UserName + "  " + result);
                                cMessage = MessageBuilder.CreateMessage(messageCode, messageParams, AppConstants.TortatiaMessageType.Error);
                                cMessage.IsError = true;
                                messages.Add(cMessage);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        cMessage = ADOperationValidator.ProcessException(ex, obj.UserName);
                        messages.Add(cMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                cMessage = ADOperationValidator.ProcessException(ex, "Mailbox");
                messages.Add(cMessage);
            }

            return UserObjects.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Mailbox", messages, ActiveDirectoryConstants.ADOperation.BulkDelete) : messages[0];
        }

        /// <summary>
        /// Grants the given delegates a permission on UserObject's mailbox, passing the Permission
        /// integer and UserObject.MailBoxRights to the server implementation for each delegate. It
        /// returns one message for the whole set rather than one per delegate.
        /// </summary>
        public TortatiaMessage DelegateMailbox(User UserObject, List<User> DelegateTo, int Permission)
        {
            string result = string.Empty;

            TortatiaMessage tortatiaMessage = new TortatiaMessage();

            try
            {
                string ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                IExchangeServer _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);
                using (var directoryAccess = new ActiveDirectoryAccess(DomainId, UserObject.Guid.ToString(), IUser))
                {
                    // Every delegate is tried; a failure stays in the message, later successes do
                    // not replace it (a later failure does). An empty list returns a message whose
                    // Code is unset.
                    foreach (User obj in DelegateTo)
                    {
                        try
                        {
                            // The mailbox entry is opened once and reused for every delegate, and
                            // each delegate is identified to the server only by UserName.
                            result = _exchServer.DelegateMailBox(directoryAccess.DirectoryEntry, obj.UserName, Permission, ValidValuesFinder.GetFriendlyDomainName(DomainId), UserObject.MailBoxRights);
                            if (result == "Success")
                            {
                                if (tortatiaMessage.Code != "ERROR_MSG")
                                {
                                    tortatiaMessage.Code = "MAIL_PERM_SUCCESS_DELEGATE_MSG";
                                }
                            }
                            else
                            {
                                tortatiaMessage.Code = "ERROR_MSG";
                                tortatiaMessage.Description = result;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Removes line breaks and cuts the text at the first period, so
                            // "Access denied. Check rights.\r\n" becomes "Access denied".
                            string errMsg = ex.Message.Replace("\n", "").Replace("\r", "");

                            errMsg = errMsg.Contains(".") ? errMsg.Substring(0, errMsg.IndexOf(".")) : errMsg;

                            tortatiaMessage.Code = "ERROR_MSG";
                            tortatiaMessage.Description = errMsg;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The same trimming applies to failures before the loop, such as version lookup or
                // binding UserObject's entry.
                string errMsg = ex.Message.Replace("\n", "").Replace("\r", "");

                errMsg = errMsg.Contains(".") ? errMsg.Substring(0, errMsg.IndexOf(".")) : errMsg;

                tortatiaMessage.Code = "ERROR_MSG";
                tortatiaMessage.Description = errMsg;
            }
            return tortatiaMessage;
        }

        /// <summary>
        /// Moves each user's mailbox to MailboxStore and audits each success. It returns a bulk
        /// summary or the single message, like CreateMailbox.
        /// </summary>
        public TortatiaMessage MoveMailbox(List<User> UserObjects, string MailboxStore)
        {
            List<TortatiaMessage> messages = new List<TortatiaMessage>();

            string messageCode = string.Empty;
            List<string> messageParams = null;

            var entryPath = new EntryPathBuilder();
            // The entry path uses the store with its first three characters removed, but
            // MoveMailBox below receives the full MailboxStore string.
            entryPath.AddAttribute("CN", FilterOperator.Equal, MailboxStore.Substring(3));

            using (var directoryAccess = new ActiveDirectoryAccess(DomainId, entryPath, false, IUser))
            {
                try
                {
                    string ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                    IExchangeServer _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);
                    foreach (var obj in UserObjects)
                    {
                        messageParams = new List<string>();

                        using (var objDirAccess = new ActiveDirectoryAccess(DomainId, obj.Guid.ToString(), IUser))
                        {
                            try
                            {
                                string result = _exchServer.MoveMailBox(objDirAccess.DirectoryEntry, MailboxStore);

                                if (result == "Success")
                                {
                                    // Replaces the user's ExchGeneral with a new object that holds
                                    // only the stripped store name. The audit therefore records
                                    // the new store, and the caller's User object loses its other
                                    // ExchGeneral values.
                                    UserExchGeneral exchgeneral = new UserExchGeneral();
                                    exchgeneral.MailboxStore = MailboxStore.Substring(3);
                                    obj.ExchGeneral = exchgeneral;
                                    AuditManager.AuditObject<User>(obj, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                                    messages.Add(ADOperationValidator.ParseTortatiaMessage(obj.UserName + "  Mailbox", ActiveDirectoryConstants.ADOperation.Move));
                                }
                                else
                                {
                                    messageCode = "OBJECT_OPERATION_REQ_ERR_MSG";
                                    messageParams.Add(obj.UserName + " " + result);
                                    cMessage = MessageBuilder.CreateMessage(messageCode, messageParams, AppConstants.TortatiaMessageType.Error);
                                    cMessage.IsError = true;
                                    messages.Add(cMessage);
                                }
                            }
                            catch (Exception ex)
                            {
                                cMessage = ADOperationValidator.ProcessException(ex, obj.UserName);
                                messages.Add(cMessage);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The label differs from CreateMailbox's "Mailbox", so failures outside the
                    // per-user loop read as "Move Mailbox".
                    cMessage = ADOperationValidator.ProcessException(ex, "Move Mailbox");
                    messages.Add(cMessage);
                }
            }

            return UserObjects.Count > 1 ? ADOperationValidator.ParseTortatiaMessageForBulkOperation("Mailbox", messages, ActiveDirectoryConstants.ADOperation.BulkMove) : messages[0];
        }

        /// <summary>
        /// Writes the user object to its directory entry, found by Guid, and returns the outcome in
        /// the shared cMessage field.
        /// </summary>
        public TortatiaMessage UpdateExchCustomAttributes(User UserObj)
        {
            using (var directoryAccess = new ActiveDirectoryAccess(DomainId, UserObj.Guid.ToString(), IUser))
            {
                try
                {
                    directoryAccess.UpdateObject<User>(UserObj, true);
                    // The success message is keyed on UserExchCustAttributes.UserName rather than
                    // on the top-level user name.
                    cMessage = ADOperationValidator.ParseTortatiaMessage(UserObj, UserObj.UserExchCustAttributes.UserName, ActiveDirectoryConstants.ADOperation.Update);
                }
                catch (Exception ex)
                {
                    cMessage = ADOperationValidator.ProcessException(ex, "Custom Attributes");
                }
            }
            return cMessage;
        }

        /// <summary>
        /// Single-delegate variant of DelegateMailbox that returns a per-call message and audits
        /// the grant. The local cMessage hides the field, so this method leaves the shared slot
        /// unchanged.
        /// </summary>
        public TortatiaMessage DelegateUserMailbox(User UserObject, string DelegateTo, int Permission)
        {
            string result = string.Empty;

            TortatiaMessage cMessage = new TortatiaMessage();
            try
            {
                var ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                var _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);
                using (var directoryAccess = new ActiveDirectoryAccess(DomainId, UserObject.Guid.ToString(), IUser))
                {
                    try
                    {
                        result = _exchServer.DelegateMailBox(directoryAccess.DirectoryEntry, DelegateTo, Permission, ValidValuesFinder.GetFriendlyDomainName(DomainId), UserObject.MailBoxRights);
                        // Single quotes are removed before the comparison, so a returned
                        // "'Success'" also counts as success and quoted error text is shown
                        // without quotes.
                        result = result.Replace("'", "");
                        string MessageCode = string.Empty;
                        List<string> messageparam = new List<string>();
                        if (result != "Success")
                        {
                            cMessage = null;

                            MessageCode = "OBJECT_OPERATION_REQ_ERR_MSG";
                            messageparam.Add(result);
                            cMessage = MessageBuilder.CreateMessage(MessageCode, messageparam, AppConstants.TortatiaMessageType.Error);
                            cMessage.IsError = true;
                        }
                        else
                        {
                            // The audit record carries the mailbox owner's Guid and logon name,
                            // the delegate and the rights granted.
                            DelegateMailboxRights audit = new DelegateMailboxRights();
                            try
                            {
                                audit.Guid = UserObject.Guid;
                                audit.UserName = UserObject.UserLogonName;
                                audit.DelegateTo = DelegateTo;
                                audit.DelegateMailBoxRights = UserObject.MailBoxRights;
                            }
                            catch (Exception)
                            { }
                            AuditManager.AuditObject(audit, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);

                            MessageCode = "OBJECT_MAILPERM_SUCCESSFULLY_MSG";
                            // The message parameters are the owner's logon name followed by the
                            // delegate name.
                            cMessage = MessageBuilder.CreateMessage(MessageCode, new List<string>() { UserObject.UserLogonName, DelegateTo }, AppConstants.TortatiaMessageType.Error);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are labelled with the delegate name, whether they happen in the
                        // server call or earlier while resolving the version or opening the entry.
                        cMessage = ADOperationValidator.ProcessException(ex, DelegateTo);
                    }
                }
            }
            catch (Exception ex)
            {
                cMessage = ADOperationValidator.ProcessException(ex, DelegateTo);
            }
            return cMessage;
        }

        /// <summary>
        /// Hands the whole group definition to the server implementation, audits a success as a
        /// Create, and returns the first collected message.
        /// </summary>
        public TortatiaMessage CreateQueryBasedGroup(ExchQueryBasedGroup queryBasedGroup)
        {
            string result = string.Empty;
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            string messageCode = string.Empty;
            List<string> messageParams = null;

            try
            {
                var ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                var _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);

                try
                {
                    // The group is created only through the server implementation; this method
                    // opens no directory entry itself.
                    result = _exchServer.CreateQueryBasedGroup(queryBasedGroup);

                    if (result == "Success")
                    {
                        AuditManager.AuditObject(queryBasedGroup, DomainId, ActiveDirectoryConstants.ActionType.Create, IUser);
                        messages.Add(ADOperationValidator.ParseTortatiaMessage(queryBasedGroup.QueryBasedGroupName + "  Query Based Distribution Group", ActiveDirectoryConstants.ADOperation.Create));
                    }
                    else
                    {
                        messageCode = "OBJECT_OPERATION_REQ_ERR_MSG";
                        messageParams = new List<string>();
                        messageParams.Add(result);
                        cMessage = MessageBuilder.CreateMessage(messageCode, messageParams, AppConstants.TortatiaMessageType.Error);
                        cMessage.IsError = true;
                        messages.Add(cMessage);
                    }
                }
                catch (Exception ex)
                {
                    cMessage = ADOperationValidator.ProcessException(ex, "QueryBasedDistributionGroup");
                    messages.Add(cMessage);
                }
            }
            catch (Exception ex)
            {
                string errMsg = ex.Message.Replace("\n", "").Replace("\r", "");

                errMsg = errMsg.Contains(".") ? errMsg.Substring(0, errMsg.IndexOf(".")) : errMsg;

                MessageBuilder.ErrorMessageBuilder(cMessage, new List<string>() { errMsg });
            }
            return messages[0];
        }

        /// <summary>
        /// Asks the server implementation to bind this domain to ExchObject.PreferredServer. On
        /// success it audits the request and returns an update message.
        /// </summary>
        public TortatiaMessage ForceExchangeToDC(ForceExch ExchObject)
        {
            string result = string.Empty;
            try
            {
                var ExchServerVersion = this.GetExchangeServerVersion(DomainId, IUser);
                var _exchServer = ExchangeSereverManager.ExchangeServer(ExchServerVersion);
                try
                {
                    result = _exchServer.SetExchDCForcefully(DomainId, ExchObject.PreferredServer);

                    if (result == "Success")
                    {
                        AuditManager.AuditObject(ExchObject, DomainId, ActiveDirectoryConstants.ActionType.Update, IUser);
                        cMessage = ADOperationValidator.ParseTortatiaMessage(ExchObject, ExchObject.PreferredServer, ActiveDirectoryConstants.ADOperation.Update);
                        // Overrides the code that ParseTortatiaMessage produced, so callers always
                        // see the modify-success code on this path.
                        cMessage.Code = "MODIFY_SUCCESS_MSG";
                    }
                    else
                    {
                        cMessage = MessageBuilder.CreateMessage("OBJECT_OPERATION_REQ_ERR_MSG", new List<string>() { result }, AppConstants.TortatiaMessageType.Error);
                        cMessage.IsError = true;
                    }
                }
                catch (Exception ex)
                {
                    cMessage = ADOperationValidator.ProcessException(ex, ExchObject.PreferredServer);
                }
            }
            catch (Exception ex)
            {
                string errMsg = ex.Message.Replace("\n", "").Replace("\r", "");

                errMsg = errMsg.Contains(".") ? errMsg.Substring(0, errMsg.IndexOf(".")) : errMsg;

                MessageBuilder.ErrorMessageBuilder(cMessage, new List<string>() { errMsg });
            }
            return cMessage;
        }

        /// <summary>
        /// Finds the domain by id, then tries its controllers in order and stops at the first
        /// serial number found. It maps that serial number to a label, and returns an empty string
        /// when no controller yields one or when anything outside the per-controller catch fails.
        /// </summary>
        public string GetExchangeServerVersion(int DomainId, IUser iUser)
        {
            string ver = string.Empty;
            try
            {
                List<Domain> domians = ValidValuesFinder.GetDomains();

                // FirstOrDefault returns null for an unknown id; the loop below then throws, and
                // the outer catch logs the error and returns "".
                Domain _domain = domians.Where(_d => _d.DomainId == DomainId).FirstOrDefault();
                string adversion = string.Empty;
                foreach (DomainController dc in _domain.DomainControllers)
                {
                    try
                    {
                        // Single quotes in the controller id are doubled before it goes into the
                        // SQL literal. A missing row makes Rows[0] throw, and the per-controller
                        // catch moves on to the next controller.
                        DataTable dt = DBAccess.GetDataSet(" SELECT * FROM DOMAIN_CTRL WHERE DOMAIN_CTRL_ID='" + dc.DomainControllerId.ToString().Replace("'", "''") + "'").Tables[0];
                        bool DCStatus = (dt.Rows[0]["STATUS"].ToString() == "Y") ? true : false;
                        // Only controllers whose STATUS column is exactly "Y" are queried, and
                        // none after a serial number has been found.
                        if (DCStatus && string.IsNullOrWhiteSpace(adversion))
                        {
                            // Reads configurationNamingContext from rootDSE with the controller's
                            // own credentials, then searches that partition for server objects,
                            // loading only serialNumber.
                            using (var rootDse = new DirectoryEntry(
                                          String.Format("LDAP://{0}/rootDSE", dc.DomainControllerName), dc.UserName, dc.Password))
                            {
                                using (var searchRoot = new DirectoryEntry(
                                           String.Format("LDAP://{0}/{1}", dc.DomainControllerName, rootDse.Properties["configurationNamingContext"].Value.ToString()),
                                           dc.UserName, dc.Password))
                                {
                                    using (var search = new DirectorySearcher(searchRoot, "(&(objectClass=msExchExchangeServer))", new[] { "serialNumber" }))
                                    {
                                        var exchangeServers = search.FindAll();
                                        foreach (SearchResult sr in exchangeServers)
                                        {
                                            // The first non-blank serial number ends the scan of
                                            // this controller's results.
                                            adversion = sr.Properties["serialNumber"][0].ToString();
                                            if (!string.IsNullOrWhiteSpace(adversion))
                                            {
                                                break;
                                            }
                                        }
                                        if (exchangeServers != null)
                                        {
                                            exchangeServers.Dispose();
                                        }
                                        GC.Collect();
                                        GC.WaitForPendingFinalizers();
                                        GC.Collect();
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                    // Stops the controller loop once a serial number is known, including after a
                    // controller whose later steps threw.
                    if (!string.IsNullOrWhiteSpace(adversion)) { break; }
                }

                // Matches by substring in this order: a serial containing "Version 14" yields
                // "2010". A serial that matches none of the four patterns leaves ver as "".
                if (adversion.Contains("Version 6"))
                {
                    ver = "2003";
                }
                else if (adversion.Contains("Version 8"))
                {
                    ver = "2007";
                }
                else if (adversion.Contains("Version 14"))
                {
                    ver = "2010";
                }
                else if (adversion.Contains("Version 15"))
                {
                    ver = "2013";
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            return ver;
        }

        /// <summary>
        /// Builds its own impersonated copy of iuser and searches the domain for entries whose cn
        /// matches SystemMailbox{*}, loading msExchHomeServerName and homeMDB. The results are
        /// parsed into UserExchGeneral objects without a result mapper.
        /// </summary>
        public static List<UserExchGeneral> GetExchDomainDetails(int domianId, IUser iuser)
        {
            var impersonatedUser = GetImpersonatedUser(iuser);

            using (var adAccess = new ActiveDirectoryAccess(domianId, impersonatedUser))
            {
                var searcher = new ActiveDirectorySearcher(adAccess, "(cn=SystemMailbox{*})", new List<string> { "msExchHomeServerName", "homeMDB" });
                var sr = searcher.FindAll();
                return searcher.ParseSearchResults<UserExchGeneral>(sr, null);
            }
        }

        /// <summary>
        /// Runs filter across the domain, loading the mapped attribute names plus "member". For
        /// each distinct member distinguished name it searches beneath that entry for person users
        /// and maps them into T through ResultMapper. The result is a flat list of members across
        /// all matched groups.
        /// </summary>
        public List<T> GetReport<T>(string reportCode, string filter, Dictionary<string, string> mappedProerties)
        {
            // Sets the mapping on the shared mapper, so the dictionary stays in effect after this
            // call returns.
            ResultMapper.MappedProperties = mappedProerties;

            var objects = new List<T>();

            ActiveDirectorySearcher dSearcher = null;
            SearchResultCollection src = null;
            // Remembers member names already handled across every group. If groups A and B both
            // list "CN=Ann,OU=Staff", Ann is searched and added only once.
            ArrayList groupMemberCollection = new ArrayList();

            using (var directoryAccess = new ActiveDirectoryAccess(DomainId, IUser))
            {
                dSearcher = new ActiveDirectorySearcher(directoryAccess, filter, mappedProerties.Keys.ToList());
                // Added after construction so member lists load even when "member" is not among
                // the mapped keys.
                dSearcher.DirectorySearcher.PropertiesToLoad.Add("member");
                src = dSearcher.DirectorySearcher.FindAll();
                foreach (SearchResult sr in src)
                {
                    for (int i = 0; i < sr.Properties["member"].Count; i++)
                    {
                        SearchResultCollection src1 = null;

                        if (!groupMemberCollection.Contains(sr.Properties["member"][i].ToString()))
                        {
                            groupMemberCollection.Add(sr.Properties["member"][i].ToString());
                            var entryPath = new EntryPathBuilder();
                            // Drops the leading three characters of the member name, so
                            // "CN=Ann,OU=Staff" becomes the CN value "Ann,OU=Staff".
                            entryPath.AddAttribute("CN", FilterOperator.Equal, sr.Properties["member"][i].ToString().Substring(3));

                            using (var directoryAccess1 = new ActiveDirectoryAccess(DomainId, entryPath, false, IUser))
                            {
                                string filterForMemberMail = "(&(objectClass=user)(objectCategory=person))";

                                var dSearcher2 = new ActiveDirectorySearcher(directoryAccess1, filterForMemberMail, mappedProerties.Keys.ToList());
                                src1 = dSearcher2.DirectorySearcher.FindAll();
                                // A member whose entry has no person-user match adds nothing to
                                // the list.
                                if (src1.Count != 0)
                                {
                                    objects.AddRange(dSearcher2.ParseSearchResults<T>(src1, ResultMapper));
                                }
                                if (src1 != null)
                                {
                                    src1.Dispose();
                                }
                                if (dSearcher2 != null)
                                {
                                    dSearcher2.Dispose();
                                }
                                GC.Collect();
                                GC.WaitForPendingFinalizers();
                                GC.Collect();
                            }
                        }
                    }
                }
            }
            // Runs after the outer using has closed the connection; the outer searcher and
            // collection are disposed here only when no exception escaped earlier.
            if (dSearcher != null)
            {
                dSearcher.Dispose();
            }
            if (src != null)
            {
                src.Dispose();
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();

            return objects;
        }

        /// <summary>
        /// Fills the existing keys of dicCustAttr with the values of the attributes of the same
        /// name on the entry built from path, with its first three characters removed. An attribute
        /// with no value sets its key to null.
        /// </summary>
        public void GetCustAttr(ref Dictionary<string, string> dicCustAttr, string path)
        {
            try
            {
                var entryPath = new EntryPathBuilder();
                entryPath.AddAttribute("CN", FilterOperator.Equal, path.Substring(3));

                using (var directoryAccess1 = new ActiveDirectoryAccess(DomainId, entryPath, false, IUser))
                {
                    // Iterating over a copy of the keys allows values to be assigned while
                    // looping; changing the dictionary during direct enumeration of Keys would
                    // throw.
                    foreach (var key in dicCustAttr.Keys.ToList())
                    {
                        dicCustAttr[key] = (directoryAccess1.DirectoryEntry.Properties[key].Value == null) ? null : directoryAccess1.DirectoryEntry.Properties[key].Value.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged, keys already processed keep their new values,
                // and the rest keep what the caller passed in.
                LogError.Publish(ex);
            }
        }
    }
}
