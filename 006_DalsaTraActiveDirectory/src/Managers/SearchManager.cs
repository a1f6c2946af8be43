using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Searches of a domain for the reports.
    /// </summary>
    public class SearchManager : BaseManager
    {
        public SearchManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// One searcher per OU (objectGUID) below which the filter is searched, or one for the
        /// whole domain when no OUs are given; each loads the given attributes. The searchers keep
        /// their bound objects, so these are not disposed here.
        /// </summary>
        public List<ActiveDirectorySearcher> GetResultCollection(string filter, int domainId, List<string> ous, List<string> propertiesToLoad)
        {
            List<ActiveDirectorySearcher> searchers = new List<ActiveDirectorySearcher>();
            foreach (string ou in ous == null || ous.Count == 0 ? new List<string> { null } : ous)
            {
                searchers.Add(new ActiveDirectorySearcher(new ActiveDirectoryAccess(domainId, ou, IUser), filter, propertiesToLoad));
            }
            return searchers;
        }
    }
}
