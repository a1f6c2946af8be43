using System.DirectoryServices;
using DalsaTra.Filters;

namespace DalsaTra.ActiveDirectory.Persistance
{
    /// <summary>
    /// DirectoryEntryParameter Entity for searching Object
    /// </summary>
    public class DirectoryEntryParameter
    {
        /// <summary>
        /// Whether the DistinguishedName is required, true by default
        /// </summary>
        private bool distinguishedNameRequired = true;


        /// <summary>
        /// Property for ObjectGuid
        /// </summary>
        public string ObjectGuid { get; set; }

        /// <summary>
        /// Property for EntryPathBuilder 
        /// </summary>
        public EntryPathBuilder EntryPathBuilder { get; set; }

        /// <summary>
        /// Sometimes caller is not Needed DistinguishedName then they set DistinguishedNameRequired to false 
        /// </summary>
        public bool DistinguishedNameRequired
        {
            // This defaults to true through the field initializer, so callers must opt out
            // explicitly.
            get { return distinguishedNameRequired; }
            set { distinguishedNameRequired = value; }
        }
        /// <summary>
        /// Property for AuthenticationType 
        /// </summary>
        public System.DirectoryServices.AuthenticationTypes AuthenticationType
        {
            // Left unset, this holds the enum's default value, not a chosen authentication mode.
            get;
            set;
        }

    }
}
