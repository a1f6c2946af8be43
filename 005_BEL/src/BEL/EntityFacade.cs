using System;
using System.Collections.Generic;
using System.Linq;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using SoldeVik.BFL;

namespace BEL
{
    /// <summary>
    /// Carries out an operation on an entity by its entity code: "ACLDELEGATION" (a
    /// List&lt;Delegation&gt;) writes or removes permissions through ACLManager; "BULK_GROUP" (a
    /// List&lt;Group&gt;), "RESTORE_USER" (a List&lt;User&gt;) and "SITE_LINK_BRIDGE" (a
    /// SiteLinkBridge) go to their business facades.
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
                default:
                    throw new NotSupportedException(entityCode);
            }
        }
    }
}
