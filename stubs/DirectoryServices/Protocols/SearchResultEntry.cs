// Stand-in for System.DirectoryServices.Protocols.SearchResultEntry (Mono's has only an internal
// constructor): one entry of a SearchResponse.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// One entry: its DN and attributes.
    /// </summary>
    public class SearchResultEntry
    {
        internal SearchResultEntry(string distinguishedName, SearchResultAttributeCollection attributes)
        {
            DistinguishedName = distinguishedName;
            Attributes = attributes;
        }

        /// <summary>
        /// The DN of the entry.
        /// </summary>
        public string DistinguishedName { get; private set; }

        /// <summary>
        /// The attributes, by lower-case name.
        /// </summary>
        public SearchResultAttributeCollection Attributes { get; private set; }
    }
}
