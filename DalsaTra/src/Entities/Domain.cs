using System.Collections.Generic;

namespace DalsaTra.Entities
{
    /// <summary>
    /// A configured domain (table DOMAIN) with its domain controllers.
    /// </summary>
    public class Domain
    {
        public int DomainId { get; set; }
        /// <summary>
        /// The NetBIOS name, e.g. "TEST".
        /// </summary>
        public string DomainName { get; set; }
        /// <summary>
        /// The DNS name, e.g. "test.local".
        /// </summary>
        public string FriendlyDomainName { get; set; }
        /// <summary>
        /// The domain's DN, e.g. "DC=test,DC=local".
        /// </summary>
        public string DefaultNamingContext { get; set; }
        public string ExchCode { get; set; }
        public List<DomainController> DomainControllers { get; set; }
    }
}
