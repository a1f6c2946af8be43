// Stand-in for System.DirectoryServices.Protocols.SearchResponse (Mono's S.DS.P cannot send requests):
// the answer to a SearchRequest.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The entries found and the response controls.
    /// </summary>
    public class SearchResponse
    {
        internal SearchResponse(SearchResultEntryCollection entries, DirectoryControl[] controls)
        {
            Entries = entries;
            Controls = controls;
        }

        /// <summary>
        /// The entries found.
        /// </summary>
        public SearchResultEntryCollection Entries { get; private set; }

        /// <summary>
        /// The response controls (a DirSyncResponseControl for a DirSync search).
        /// </summary>
        public DirectoryControl[] Controls { get; private set; }
    }
}
