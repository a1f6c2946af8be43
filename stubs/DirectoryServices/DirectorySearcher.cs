// Stand-in for System.DirectoryServices.DirectorySearcher (Mono's has no Tombstone, sends no paging or
// show-deleted control and returns strings only): an LDAP search below a DirectoryEntry.
using System.Collections.Generic;
using System.Collections.Specialized;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// Searches the directory below SearchRoot with the root's server and credentials.
    /// </summary>
    public class DirectorySearcher : IDisposable
    {
        private string filter = "(objectClass=*)";

        /// <summary>
        /// Searches below searchRoot for every object.
        /// </summary>
        public DirectorySearcher(DirectoryEntry searchRoot) : this(searchRoot, null, null)
        {
        }

        /// <summary>
        /// Searches below searchRoot with a filter.
        /// </summary>
        public DirectorySearcher(DirectoryEntry searchRoot, string filter) : this(searchRoot, filter, null)
        {
        }

        /// <summary>
        /// Searches below searchRoot with a filter, loading the given attributes (null: all).
        /// </summary>
        public DirectorySearcher(DirectoryEntry searchRoot, string filter, string[] propertiesToLoad)
        {
            SearchRoot = searchRoot;
            Filter = filter;
            PropertiesToLoad = new StringCollection();
            if (propertiesToLoad != null)
            {
                PropertiesToLoad.AddRange(propertiesToLoad);
            }
            SearchScope = SearchScope.Subtree;
        }

        /// <summary>
        /// Where the search starts.
        /// </summary>
        public DirectoryEntry SearchRoot { get; set; }

        /// <summary>
        /// The LDAP filter; outer parentheses may be left out; empty means every object.
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set { filter = string.IsNullOrEmpty(value) ? "(objectClass=*)" : value.StartsWith("(") ? value : "(" + value + ")"; }
        }

        /// <summary>
        /// The attributes to load; empty loads all. "adspath" is always in the results.
        /// </summary>
        public StringCollection PropertiesToLoad { get; private set; }

        /// <summary>
        /// Base, OneLevel or Subtree (the default).
        /// </summary>
        public SearchScope SearchScope { get; set; }

        /// <summary>
        /// Above 0: fetch the results in pages of this size (paged-results control).
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Above 0: return at most this many results.
        /// </summary>
        public int SizeLimit { get; set; }

        /// <summary>
        /// True: deleted objects (tombstones) are found too (show-deleted control).
        /// </summary>
        public bool Tombstone { get; set; }

        /// <summary>
        /// The first result, or null.
        /// </summary>
        public SearchResult FindOne()
        {
            SearchResultCollection all = Find(1);
            return all.Count == 0 ? null : all[0];
        }

        /// <summary>
        /// All results.
        /// </summary>
        public SearchResultCollection FindAll()
        {
            return Find(SizeLimit);
        }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }

        private SearchResultCollection Find(int sizeLimit)
        {
            DirectoryEntry root = SearchRoot ?? new DirectoryEntry("LDAP://");
            string[] attrs = null;
            if (PropertiesToLoad.Count > 0)
            {
                List<string> names = new List<string>();
                foreach (string name in PropertiesToLoad)
                {
                    if (!name.Equals("adspath", StringComparison.OrdinalIgnoreCase))
                    {
                        names.Add(name);
                    }
                }
                attrs = names.Count > 0 ? names.ToArray() : new[] { "1.1" };
            }
            List<N.LdapControl> controls = new List<N.LdapControl>();
            if (Tombstone)
            {
                controls.Add(LdapSession.Control(LdapSession.ShowDeletedOid, true, null));
            }
            LdapSession session = root.Session;
            AdsPath rootPath = AdsPath.Parse(root.Path);
            List<SearchResult> results = new List<SearchResult>();
            foreach (N.LdapEntry e in session.Search(root.Dn, (int)SearchScope, Filter, attrs, PageSize, controls, out _, sizeLimit))
            {
                string path = rootPath.For(e.DN);
                ResultPropertyCollection props = new ResultPropertyCollection();
                foreach (N.LdapAttribute a in e.getAttributeSet())
                {
                    props.Add(a.Name, AttributeSyntax.Convert(session, a, true));
                }
                props.Add("adspath", new List<object> { path });
                results.Add(new SearchResult(root, path, props));
                if (sizeLimit > 0 && results.Count == sizeLimit)
                {
                    break;
                }
            }
            return new SearchResultCollection(results);
        }
    }
}
