/*
 * Site link bridge requests go through the business entity facade. Create and PerformOperation
 * each build a new SiteLinkBridgeDL and pass the entity, domain id and user on to it, without
 * miscParams. Update and Delete always throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;
using ActiveDirectoryManager.Common;
using System.Security.Principal;
using DataClasses.Entities;
using DalsaTra.ActiveDirectory.Managers;
using SoldeVik.BFL;

namespace BEL.Site
{
    public class SiteLinkBridgeBL : IBusinessEntityFacade<SiteLinkBridge>
    {
        #region IBusinessEntityFacade<SiteLink> Members

        public TortatiaMessage Create(SiteLinkBridge entity, int domianId, string containerGuid, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            // A fresh data-layer object is made on every call, so no state is shared between
            // calls.
            DAL.Site.SiteLinkBridgeDL siteLinkBridgeDL = new DAL.Site.SiteLinkBridgeDL();
            return siteLinkBridgeDL.Create(entity, domianId, containerGuid, iUser);
        }

        public TortatiaMessage Delete(SiteLinkBridge entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        public TortatiaMessage PerformOperation(SiteLinkBridge entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            DAL.Site.SiteLinkBridgeDL siteLinkBridgeDL = new DAL.Site.SiteLinkBridgeDL();
            return siteLinkBridgeDL.PerformOperation(entity, domianId, iUser);
        }

        public TortatiaMessage Update(SiteLinkBridge entity, int domianId, IUser iUser, Dictionary<string, object> miscParams = null)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
