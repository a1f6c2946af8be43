using System.Collections.Generic;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// This class defines forest and domain both in forest and child domains
    /// </summary>
    public class DomainForest
    {
        #region Properties

        /// <summary>
        /// Name of the Forest
        /// </summary>
        public string ForestName { get; set; }

        /// <summary>
        /// Dictionary Contsf Domain and its DCs
        /// </summary>
        public Dictionary<string, string> Domains { get; set; }
        #endregion
    }
}
