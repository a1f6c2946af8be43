// Stand-in for System.DirectoryServices.SearchResultCollection (Mono's is built on its string-only
// search): the objects found by DirectorySearcher.FindAll.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices
{
    /// <summary>
    /// The results of a search, all read when the search ran.
    /// </summary>
    public class SearchResultCollection : ReadOnlyCollectionBase, IDisposable
    {
        internal SearchResultCollection(List<SearchResult> results)
        {
            InnerList.AddRange(results);
        }

        /// <summary>
        /// One result.
        /// </summary>
        public SearchResult this[int index]
        {
            get { return (SearchResult)InnerList[index]; }
        }

        /// <summary>
        /// Nothing to free: the results are plain objects.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
