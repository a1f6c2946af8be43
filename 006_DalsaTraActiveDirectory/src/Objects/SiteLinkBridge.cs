using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A site link bridge of an inter-site transport. SiteLinkList holds the DNs of the bridged
    /// site links when a bridge is created, the site names when a domain controller is set to
    /// cover sites.
    /// </summary>
    [DirectoryType("siteLinkBridge")]
    public class SiteLinkBridge : EntryObject
    {
        /// <summary>
        /// The transport container, e.g. "IP".
        /// </summary>
        public string Folder { get; set; }

        public string SiteLinkBridgeName { get; set; }

        [DirectoryProperty("cn")]
        public string cn { get; set; }

        [DirectoryProperty("description")]
        public string Description { get; set; }

        [DirectoryProperty("siteLinkList")]
        public object[] SiteLinkList { get; set; }
    }
}
