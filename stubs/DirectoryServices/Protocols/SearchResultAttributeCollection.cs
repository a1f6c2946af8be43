// Stand-in for System.DirectoryServices.Protocols.SearchResultAttributeCollection (Mono's has only an
// internal constructor): the attributes of a SearchResultEntry.
using System.Collections;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The attributes of an entry, keyed by lower-case name as on Windows ("member;range=1-1" too).
    /// </summary>
    public class SearchResultAttributeCollection : DictionaryBase
    {
        internal SearchResultAttributeCollection()
        {
        }

        /// <summary>
        /// An attribute, or null when absent; the name ignores case.
        /// </summary>
        public DirectoryAttribute this[string attributeName]
        {
            get { return (DirectoryAttribute)InnerHashtable[attributeName.ToLowerInvariant()]; }
        }

        /// <summary>
        /// The lower-case attribute names.
        /// </summary>
        public ICollection AttributeNames
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Whether the entry has the attribute; the name ignores case.
        /// </summary>
        public bool Contains(string attributeName)
        {
            return InnerHashtable.Contains(attributeName.ToLowerInvariant());
        }

        internal void Add(DirectoryAttribute attribute)
        {
            InnerHashtable[attribute.Name.ToLowerInvariant()] = attribute;
        }
    }
}
