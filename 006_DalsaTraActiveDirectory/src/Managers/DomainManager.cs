/*
 * Reads the domain and forest layout from Active Directory. GetDomainsinForest binds to RootDSE
 * and takes the configuration naming context from it. It then searches that partition for entries
 * that have a NETBIOSName and maps each entry's ncname to its dnsroot. GetForests instead walks
 * the domains returned by ValidValuesFinder.GetDomains. It asks each domain's first domain
 * controller for its forest and groups the forest's domains under one DomainForest per forest
 * name.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;

using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Filters;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class DomainManager : BaseManager
    {
        /// <summary>
        /// DomainId and IUser live on BaseManager and are passed to both ActiveDirectoryAccess
        /// bindings that GetDomainsinForest opens.
        /// </summary>
        public DomainManager(int domainId, IUser iUser)
        {
            this.DomainId = domainId;
            IUser = iUser;
        }

        public Dictionary<string, string> GetDomainsinForest()
        {
            Dictionary<string, string> lDomains = new Dictionary<string, string>();
            try
            {
                EntryPathBuilder entrypathBuilder = new EntryPathBuilder();
                entrypathBuilder.AddAttribute("", FilterOperator.None, "RootDSE");

                using (ActiveDirectoryAccess rootDSE = new ActiveDirectoryAccess(this.DomainId, entrypathBuilder, false, IUser))
                {
                    // A second binding is needed because the search must start at the
                    // configuration partition, whose distinguished name RootDSE only reports.
                    string configPath = rootDSE.DirectoryEntry.Properties["configurationNamingContext"].Value.ToString();
                    entrypathBuilder = new EntryPathBuilder();
                    entrypathBuilder.AddAttribute("", FilterOperator.None, configPath);
                    using (ActiveDirectoryAccess accessor = new ActiveDirectoryAccess(this.DomainId, entrypathBuilder, false, IUser))
                    {
                        using (DirectorySearcher searcher = new DirectorySearcher(accessor.DirectoryEntry))
                        {
                            searcher.Filter = "(NETBIOSName=*)";              //  search filter for all Domains.
                            searcher.PropertiesToLoad.Add("dnsroot");   // FriendlyName  to DNSNAme.
                            searcher.PropertiesToLoad.Add("ncname");    //DN
                            // Each result must carry both ncname and dnsroot, because reading
                            // index 0 of a missing value throws. A repeated ncname also throws
                            // from Dictionary.Add, and the catch below passes any such error on
                            // unchanged.
                            using (SearchResultCollection sCollection = searcher.FindAll())
                            {
                                foreach (SearchResult result in sCollection)
                                {
                                    lDomains.Add(result.Properties["ncname"][0].ToString(), result.Properties["dnsroot"][0].ToString());
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return lDomains;
        }

        public List<DomainForest> GetForests()
        {
            var lForests = new List<DomainForest>();
            try
            {
                // A configured domain with no domain controller throws at index 0 below; the inner
                // catch then skips that domain.
                var lDomains = ValidValuesFinder.GetDomains();
                foreach (var d in lDomains)
                {
                    try
                    {
                        var dc = new DirectoryContext(DirectoryContextType.DirectoryServer, d.DomainControllers[0].DomainControllerName, d.DomainControllers[0].UserName, d.DomainControllers[0].Password);
                        var forest = Forest.GetForest(dc);
                        // All domains of one forest report the same forest name, so only the first
                        // reachable domain builds the entry. For example, configured domains A and
                        // B in forest F produce a single DomainForest F.
                        var domainForest = lForests.Where(d1 => d1.ForestName == forest.Name).FirstOrDefault();
                        if (domainForest == null)
                        {
                            domainForest = new DomainForest();
                            domainForest.ForestName = forest.Name;
                            Dictionary<string, string> lDomain = new Dictionary<string, string>();
                            foreach (System.DirectoryServices.ActiveDirectory.Domain dmn in forest.Domains)
                            {
                                // Names are matched against FriendlyDomainName without regard to
                                // case. A forest domain with no configured match is stored with
                                // the id "-1".
                                var vDomain = lDomains.Where(dm => string.Equals(dm.FriendlyDomainName, dmn.Name, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                                if (vDomain == null)
                                {
                                    lDomain.Add(dmn.Name, "-1");
                                }
                                else
                                {
                                    lDomain.Add(dmn.Name, vDomain.DomainId.ToString());
                                }
                            }
                            domainForest.Domains = lDomain;
                            lForests.Add(domainForest);
                        }
                    }
                    //Domain unavailable.
                    catch
                    {

                    }
                }
                
            }
            catch (Exception)
            {
            }
            // Failures, whether for one domain or while loading the list, are swallowed. The list
            // therefore holds only the forests that were gathered, and it may be empty.
            return lForests;
        }
    }
}
