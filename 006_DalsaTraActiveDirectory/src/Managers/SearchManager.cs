using System;
using System.Collections.Generic;
using System.DirectoryServices;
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

        /// <summary>
        /// The domain's OUs and containers: distinguished name -> objectGUID.
        /// </summary>
        public Dictionary<string, string> GetAllOUContainerGuidAndDistingName()
        {
            Dictionary<string, string> containers = new Dictionary<string, string>();
            using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(DomainId, IUser))
            using (ActiveDirectorySearcher searcher = new ActiveDirectorySearcher(access, "(|(objectClass=organizationalUnit)(objectClass=container))", new List<string> { "distinguishedName", "objectGUID" }))
            {
                foreach (SearchResult result in searcher.FindAll())
                {
                    containers[result.Properties["distinguishedName"][0].ToString()] = new Guid((byte[])result.Properties["objectGUID"][0]).ToString();
                }
            }
            return containers;
        }
    }
}
