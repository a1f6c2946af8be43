// Stand-in for System.DirectoryServices.Protocols.SearchResultEntryCollection (Mono's has no public way
// to fill it): the entries of a SearchResponse.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The entries of a search response.
    /// </summary>
    public class SearchResultEntryCollection : ReadOnlyCollectionBase
    {
        internal SearchResultEntryCollection(List<SearchResultEntry> entries)
        {
            InnerList.AddRange(entries);
        }

        /// <summary>
        /// One entry.
        /// </summary>
        public SearchResultEntry this[int index]
        {
            get { return (SearchResultEntry)InnerList[index]; }
        }
    }
}
