// Stand-in for System.DirectoryServices.SearchResult (Mono's gives binary values as strings): one object
// found by a DirectorySearcher.
namespace System.DirectoryServices
{
    /// <summary>
    /// One object of a search: its path and the loaded attributes.
    /// </summary>
    public class SearchResult
    {
        private readonly DirectoryEntry root;

        internal SearchResult(DirectoryEntry root, string path, ResultPropertyCollection properties)
        {
            this.root = root;
            Path = path;
            Properties = properties;
        }

        /// <summary>
        /// The ADSI path of the object.
        /// </summary>
        public string Path { get; private set; }

        /// <summary>
        /// The loaded attributes, keyed in lower case, with "adspath".
        /// </summary>
        public ResultPropertyCollection Properties { get; private set; }

        /// <summary>
        /// The object as a DirectoryEntry with the search root's credentials.
        /// </summary>
        public DirectoryEntry GetDirectoryEntry()
        {
            return new DirectoryEntry(Path, root.UserName, root.PasswordText, root.AuthenticationType);
        }
    }
}
