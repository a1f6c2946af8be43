using System;
using System.Collections.Generic;
using System.Linq;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using SoldeVik.BFL;
using ADUser = DalsaTra.ActiveDirectory.Objects.User;

namespace BEL
{
    /// <summary>
    /// Carries out an operation on an entity by its entity code: "ACLDELEGATION" (a
    /// List&lt;Delegation&gt;) writes or removes permissions through ACLManager; "BULK_GROUP" (a
    /// List&lt;Group&gt;), "RESTORE_USER" (a List&lt;User&gt;) and "SITE_LINK_BRIDGE" (a
    /// SiteLinkBridge), "CONNECT_MAILBOX" (a List&lt;ConnectMailbox&gt;, Update) go to their
    /// business facades; "USER_EXCH_MODIFY" (a List&lt;User&gt;) writes the users' Exchange mailbox
    /// features.
    /// </summary>
    public class EntityFacade
    {
        /// <summary>
        /// Creates the entity in the domain.
        /// </summary>
        public TortatiaMessage Create<T>(string entityCode, T entity, int domainId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            switch (entityCode)
            {
                case "ACLDELEGATION":
                    return new ACLManager(domainId, iUser).DelegateObject((List<Delegation>)(object)entity);
                default:
                    return Facade<T>(entityCode).Create(entity, domainId, containerGuid, iUser, miscParams);
            }
        }

        /// <summary>
        /// Deletes the entity from the domain; a list gives one message, or a bulk message for more
        /// than one item.
        /// </summary>
        public TortatiaMessage Delete<T>(string entityCode, T entity, int domainId, IUser iUser)
        {
            switch (entityCode)
            {
                case "ACLDELEGATION":
                    ACLManager manager = new ACLManager(domainId, iUser);
                    List<TortatiaMessage> messages = ((List<Delegation>)(object)entity).Select(manager.RemoveDelegation).ToList();
                    return messages.Count == 1 ? messages[0]
                        : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Permissions", messages, ActiveDirectoryConstants.ADOperation.Remove);
                default:
                    return Facade<T>(entityCode).Delete(entity, domainId, iUser);
            }
        }

        private static IBusinessEntityFacade<T> Facade<T>(string entityCode)
        {
            switch (entityCode)
            {
                case "BULK_GROUP":
                    return (IBusinessEntityFacade<T>)new Group.BulkGroupBL();
                case "RESTORE_USER":
                    return (IBusinessEntityFacade<T>)new User.RestoreUserBL();
                case "SITE_LINK_BRIDGE":
                    return (IBusinessEntityFacade<T>)new Site.SiteLinkBridgeBL();
                case "CONNECT_MAILBOX":
                    return (IBusinessEntityFacade<T>)new Exchange.ConnectMailboxBL();
                default:
                    throw new NotSupportedException(entityCode);
            }
        }

        /// <summary>
        /// Updates the entity in the domain; a list gives one message, or a bulk message for more
        /// than one item. details carries the calling page's PAGE_ID.
        /// </summary>
        public TortatiaMessage Update<T>(string entityCode, T entity, int domainId, IUser iUser, Dictionary<string, object> details)
        {
            switch (entityCode)
            {
                case "USER_EXCH_MODIFY":
                    List<TortatiaMessage> messages = ((List<ADUser>)(object)entity).Select(user => UpdateMailboxFeatures(user, domainId, iUser)).ToList();
                    return messages.Count == 1 ? messages[0]
                        : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Users", messages, ActiveDirectoryConstants.ADOperation.Update);
                default:
                    return Facade<T>(entityCode).Update(entity, domainId, iUser, details);
            }
        }

        /// <summary>
        /// Writes the user's mailbox features (msExchOmaAdminWirelessEnable, protocolSettings) to
        /// the user's object, found by its objectGUID.
        /// </summary>
        private static TortatiaMessage UpdateMailboxFeatures(ADUser user, int domainId, IUser iUser)
        {
            try
            {
                using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(domainId, user.Guid.ToString(), iUser))
                {
                    access.UpdateObject(user.MailboxFeatures, true);
                }
                return ADOperationValidator.ParseTortatiaMessage(user.UserName, ActiveDirectoryConstants.ADOperation.Update);
            }
            catch (Exception ex)
            {
                return ADOperationValidator.ProcessException(ex, user.UserName);
            }
        }
    }
}
