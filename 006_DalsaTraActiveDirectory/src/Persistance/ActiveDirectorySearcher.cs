using System.Collections.Generic;
using System.DirectoryServices;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Persistance;

namespace DalsaTra.ActiveDirectory.Persistance
{
    /// <summary>
    /// A paged search below the object an ActiveDirectoryAccess is bound to, with its account;
    /// the whole subtree unless a scope is given. Results are turned into entities by a mapper.
    /// </summary>
    public class ActiveDirectorySearcher : DisposableObject
    {
        public ActiveDirectorySearcher(ActiveDirectoryAccess access, string filter) : this(access, filter, null, SearchScope.Subtree)
        {
        }

        public ActiveDirectorySearcher(ActiveDirectoryAccess access, string filter, SearchScope scope) : this(access, filter, null, scope)
        {
        }

        public ActiveDirectorySearcher(ActiveDirectoryAccess access, string filter, List<string> propertiesToLoad) : this(access, filter, propertiesToLoad, SearchScope.Subtree)
        {
        }

        /// <summary>
        /// A search with the filter, loading the given attributes (null: all).
        /// </summary>
        public ActiveDirectorySearcher(ActiveDirectoryAccess access, string filter, List<string> propertiesToLoad, SearchScope scope)
        {
            DirectorySearcher = new DirectorySearcher(access.DirectoryEntry, filter, propertiesToLoad == null ? null : propertiesToLoad.ToArray());
            DirectorySearcher.SearchScope = scope;
            DirectorySearcher.PageSize = 1000;
        }

        public DirectorySearcher DirectorySearcher { get; private set; }

        public SearchResultCollection FindAll()
        {
            return DirectorySearcher.FindAll();
        }

        /// <summary>
        /// One entity per result, mapped by resultMapper (null: by the entity's DirectoryProperty
        /// attributes).
        /// </summary>
        public List<T> ParseSearchResults<T>(SearchResultCollection results, DalsaTra.Utils.IResultMapper resultMapper = null)
        {
            List<T> items = new List<T>();
            foreach (SearchResult result in results)
            {
                items.Add(ParseSearchResults<T>(result, resultMapper));
            }
            return items;
        }

        /// <summary>
        /// The entity of one result; a loaded EntryObject starts with no recorded changes.
        /// </summary>
        public T ParseSearchResults<T>(SearchResult result, DalsaTra.Utils.IResultMapper resultMapper)
        {
            T item = (resultMapper ?? new ResultMapper()).Map<T>(result);
            EntryObject entry = item as EntryObject;
            if (entry != null)
            {
                entry.ClearChanges();
            }
            return item;
        }

        protected override void Dispose(bool disposing)
        {
            DirectorySearcher.Dispose();
        }
    }
}
