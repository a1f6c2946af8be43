/*
 * Creates and updates site link objects in the configuration partition through
 * ActiveDirectoryAccess, using the DomainId and IUser set by the constructor. Each operation turns
 * its outcome into a TortatiaMessage. Success goes through
 * ADOperationValidator.ParseTortatiaMessage and a write failure through
 * ADOperationValidator.ProcessException, so directory errors during the write come back as a
 * message rather than an exception.
 */
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;
using DalsaTra.Filters;
using System;
using System.Collections.Generic;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class SiteLinkManager : BaseManager
    {
        private TortatiaMessage cMessage = MessageBuilder.CreateMessage();

        public SiteLinkManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        /// <summary>
        /// Creates the link under CN=Folder,CN=Inter-Site Transports,CN=Sites,CN=Configuration, so
        /// Folder must name an existing container there. Only errors from CreateObject and message
        /// parsing become a message; a failure while binding to the container throws to the caller.
        /// </summary>
        public TortatiaMessage CreateSiteLink(SiteLink siteLinkObj)
        {
            List<TortatiaMessage> cMessages = new List<TortatiaMessage>();
            TortatiaMessage message = MessageBuilder.CreateMessage();
            EntryPathBuilder entryPath = new EntryPathBuilder();
            entryPath.AddAttribute("CN", FilterOperator.Equal, siteLinkObj.Folder);
            entryPath.AddAttribute("CN", FilterOperator.Equal, "Inter-Site Transports");
            entryPath.AddAttribute("CN", FilterOperator.Equal, "Sites");
            entryPath.AddAttribute("CN", FilterOperator.Equal, "Configuration");
            // cn, the naming attribute of the new entry, is copied from SiteLinkName so that the
            // object is named after the link.
            siteLinkObj.cn = siteLinkObj.SiteLinkName;
            using (ActiveDirectoryAccess siteLinkEntity = new ActiveDirectoryAccess(DomainId, entryPath, true, IUser))
            {
                try
                {
                    siteLinkEntity.CreateObject<SiteLink>(siteLinkObj, true);
                    message = ADOperationValidator.ParseTortatiaMessage(siteLinkObj, siteLinkObj.SiteLinkName + "  SiteLink", ActiveDirectoryConstants.ADOperation.Create);
                }
                // If creation failed, send error list and set success to false
                catch (Exception ex)
                {
                    message = ADOperationValidator.ProcessException(ex, siteLinkObj.SiteLinkName);
                }
            }
            return message;
        }

        /// <summary>
        /// Binds to the existing object by its Guid rather than by a path, so siteLinkObj.Guid must
        /// hold the stored object's GUID. Unlike creation, this method does not reset cn from
        /// SiteLinkName.
        /// </summary>
        public TortatiaMessage UpdateSiteLink(SiteLink siteLinkObj)
        {
            List<TortatiaMessage> cMessages = new List<TortatiaMessage>();
            TortatiaMessage message = MessageBuilder.CreateMessage();
            using (ActiveDirectoryAccess siteLinkEntity = new ActiveDirectoryAccess(DomainId, siteLinkObj.Guid.ToString(), IUser))
            {
                try
                {
                    siteLinkEntity.UpdateObject<SiteLink>(siteLinkObj, true);
                    message = ADOperationValidator.ParseTortatiaMessage(siteLinkObj, siteLinkObj.SiteLinkName + "  SiteLink", ActiveDirectoryConstants.ADOperation.Update);
                }
                // If updation failed, send error list and set success to false
                catch (Exception ex)
                {
                    message = ADOperationValidator.ProcessException(ex, siteLinkObj.SiteLinkName);
                }
            }
            return message;
        }

        public TortatiaMessage MoveDomainControllers(SiteLink SiteToMove, SiteLink MoveSite, string Server)
        {
            List<TortatiaMessage> cMessages = new List<TortatiaMessage>();
            TortatiaMessage message = MessageBuilder.CreateMessage();
            SiteToMove.cn = SiteToMove.SiteLinkName;
            using (ActiveDirectoryAccess siteLinkEntity = new ActiveDirectoryAccess(DomainId, SiteToMove.Guid.ToString(), IUser))
            {
            }
            return message;
        }
    }
}
