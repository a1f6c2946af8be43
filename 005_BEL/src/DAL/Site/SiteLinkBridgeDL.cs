using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace DAL.Site
{
    /// <summary>
    /// Site-link bridges in the configuration partition, through SiteLinkBridgeManager.
    /// </summary>
    public class SiteLinkBridgeDL
    {
        /// <summary>
        /// Creates the bridge of the given site links.
        /// </summary>
        public TortatiaMessage Create(SiteLinkBridge siteLinkBridge, int domainId, string containerGuid, IUser iUser)
        {
            return new SiteLinkBridgeManager(domainId, iUser).CreateSiteLinkManager(siteLinkBridge);
        }

        /// <summary>
        /// Sets the sites that the domain's controller covers.
        /// </summary>
        public TortatiaMessage PerformOperation(SiteLinkBridge siteLinkBridge, int domainId, IUser iUser)
        {
            return new SiteLinkBridgeManager(domainId, iUser).CreateControltoCoverSite(siteLinkBridge);
        }
    }
}
