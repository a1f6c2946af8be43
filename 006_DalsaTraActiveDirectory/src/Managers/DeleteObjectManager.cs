/*
 * Searches the Deleted Objects container of one or more domains for tombstoned directory objects
 * and returns them in one of four forms: typed items, rows of a caller-supplied table mapper, a
 * raw result collection, or a count. Every variant opens an ActiveDirectoryAccess for the domain,
 * moves its entry path to cn=Deleted Objects under the domain root, and runs a one-level
 * DirectorySearcher with Tombstone enabled. Limiting results to organizational units means
 * appending a lastknownparent clause to the caller's filter and running one search per OU. The
 * table and count variants also switch impersonation on for each domain and restore the caller's
 * original setting at the end.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DalsaTra.Utils;

namespace DalsaTra.ActiveDirectory.Managers
{
    public class DeleteObjectManager : BaseManager
    {
        /// <summary>
        /// Created lazily by ResultMapper and kept for the manager's lifetime, so the generic
        /// DeletedObjects reuses one mapper and overwrites its MappedProperties on each call.
        /// </summary>
        private ReportObjectResultMapper _resultMapper;

        private ReportObjectResultMapper ResultMapper
        {
            get
            {
                if (_resultMapper == null)
                    _resultMapper = new ReportObjectResultMapper();
                return _resultMapper;
            }
            set
            {
                _resultMapper = value;
            }
        }
        /// <summary>
        /// The domain id is read only by the single-domain DeletedObjects; the multi-domain
        /// variants take their own list of domain ids.
        /// </summary>
        public DeleteObjectManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }
        public List<T> Search<T>(string filter, List<string> lstSelectedDomainOUs, List<string> propertiesToLoad = null)
        {
            List<T> lstT = null;
            var dirParameter = new DirectoryEntryParameter();
            dirParameter.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;

            return lstT;
        }
        /// <summary>
        /// Gathers deleted objects from every domain in domainIds into one list of T.
        /// ActiveDirectorySearcher.ParseSearchResults turns each search result into one item, using
        /// the shared result mapper, and the keys of mappedProperties are the attributes loaded.
        /// Without OUs the whole container is searched with the filter as given. With OUs, each OU
        /// gets its own search and a failing OU is skipped silently, while any other failure
        /// propagates to the caller.
        /// </summary>
        public List<T> DeletedObjects<T>(List<int> domainIds, string filter, Dictionary<string, string> mappedProperties, List<string> lstOus)
        {
            List<T> deletedObjects;

            try
            {
                deletedObjects = new List<T>();
                ResultMapper.MappedProperties = mappedProperties;
                foreach (var domainId in domainIds)
                {
                    using (ActiveDirectoryAccess psaccess = new ActiveDirectoryAccess(domainId, IUser))
                    {
                        var path = psaccess.DirectoryEntry.Path;
                        path = path.Substring(0, path.LastIndexOf("/") + 1) + "cn=Deleted Objects," + path.Substring(path.LastIndexOf("/") + 1);
                        psaccess.DirectoryEntry.Path = path;
                        psaccess.DirectoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;
                        if (lstOus != null && lstOus.Count > 0)
                        {
                            foreach (string ou in lstOus)
                            {
                                try
                                {
                                    CommonManager commManager = new CommonManager(domainId, IUser);
                                    // Drops the filter's last character, taken to be the closing
                                    // parenthesis of an AND clause, and appends the OU's
                                    // lastknownparent clause plus two closers:
                                    // (&(objectClass=user)) becomes
                                    // (&(objectClass=user)(lastknownparent=OU=Sales,DC=corp,DC=local)).
                                    // The OU string must parse as a Guid; otherwise new Guid
                                    // throws and the empty catch below skips this OU.
                                    var totalFilter = filter.Substring(0, filter.Length - 1) + "(lastknownparent=" + commManager.GetDistinguishedName(new Guid(ou)) + "))";

                                    var psQuery = new ActiveDirectorySearcher(psaccess, totalFilter, mappedProperties.Keys.ToList());
                                    DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, totalFilter, mappedProperties.Keys.ToArray());
                                    dSearch.PageSize = 200000;
                                    // OneLevel returns only the direct children of the Deleted
                                    // Objects container, and Tombstone lets the search return
                                    // deleted objects at all. A non-zero PageSize makes FindAll
                                    // page through the results rather than stopping at the
                                    // server's size limit.
                                    dSearch.SearchScope = SearchScope.OneLevel;
                                    dSearch.Tombstone = true;
                                    SearchResultCollection distSearchRes = dSearch.FindAll();
                                    foreach (SearchResult searchResult in distSearchRes)
                                    {
                                        // Each search result yields exactly one T, wrapped in a
                                        // one-item list for AddRange.
                                        deletedObjects.AddRange(new List<T> { psQuery.ParseSearchResults<T>(searchResult, ResultMapper) });
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            // A null or empty OU list leads here: one search over the whole
                            // container with the caller's filter unchanged.
                            var psQuery = new ActiveDirectorySearcher(psaccess, filter, mappedProperties.Keys.ToList());
                            DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, filter, mappedProperties.Keys.ToArray());
                            dSearch.SearchScope = SearchScope.OneLevel;
                            dSearch.PageSize = 200000;
                            dSearch.Tombstone = true;
                            SearchResultCollection distSearchRes = dSearch.FindAll();
                            foreach (SearchResult searchResult in distSearchRes)
                            {
                                deletedObjects.AddRange(new List<T> { psQuery.ParseSearchResults<T>(searchResult, ResultMapper) });
                            }
                        }
                    }
                    // Called after each domain with the whole accumulated list, which by then also
                    // holds the items of earlier domains.
                    ReportManager.FillDomainsinList<T>(ref deletedObjects, domainId);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return deletedObjects;
        }

        /// <summary>
        /// Sends every search result to resultMapper and returns its ResultMappedTable. The mapper
        /// must actually be a DalsaTra.Utils.ResultTableMapper: it is cast to one, and an
        /// InvalidCastException escapes otherwise.
        /// </summary>
        public DataTable DeletedObjects(List<int> domainIds, string filter, Dictionary<string, string> mappedProperties, IResultMapper resultMapper, List<string> lstSelectedDomainOUs = null)
        {
            // The caller's impersonation flag is captured once. It chooses the search branch for
            // every domain, and the finally block restores it even when a search throws between
            // switching impersonation on and off.
            var impersonateUser = IUser.ImpersonationEnabled;
            try
            {
                DalsaTra.Utils.ResultTableMapper dTableMapper = (DalsaTra.Utils.ResultTableMapper)resultMapper;
                dTableMapper.MappedProperties = mappedProperties;
                foreach (var domainId in domainIds)
                {
                    var domainName = ValidValuesFinder.GetFriendlyDomainName(domainId);
                    // Registers the domain's friendly name with itself as key, labelled Domain
                    // Name, once for each domain in the list.
                    dTableMapper.AdditionalProperties.Add(domainName, new KeyValuePair<string, string>(domainName, "Domain Name"));
                    bool impersonationSwitchedOn = false;
                    // For any user whose UserGuid is not "1", impersonation is forced on for this
                    // domain's searches and switched back off afterwards; if it was already on, it
                    // is left alone.
                    if (IUser.UserGuid != "1" && !IUser.ImpersonationEnabled)
                    {
                        IUser.ImpersonationEnabled = true;
                        impersonationSwitchedOn = true;
                    }
                    using (ActiveDirectoryAccess psaccess = new ActiveDirectoryAccess(domainId, IUser))
                    {
                        var path = psaccess.DirectoryEntry.Path;
                        path = path.Substring(0, path.LastIndexOf("/") + 1) + "cn=Deleted Objects," + path.Substring(path.LastIndexOf("/") + 1);
                        psaccess.DirectoryEntry.Path = path;
                        psaccess.DirectoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;

                        // Only a caller who already had impersonation on and passed no OU list
                        // searches the whole container; every other caller is limited to OUs.
                        if (impersonateUser && lstSelectedDomainOUs == null)
                        {
                            var psQuery = new ActiveDirectorySearcher(psaccess, filter, mappedProperties.Keys.ToList());
                            DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, filter, mappedProperties.Keys.ToArray());
                            dSearch.PageSize = 200000;
                            dSearch.SearchScope = SearchScope.OneLevel;
                            dSearch.Tombstone = true;
                            SearchResultCollection distSearchRes = dSearch.FindAll();
                            foreach (SearchResult searchResult in distSearchRes)
                            {
                                resultMapper.Map<object>(searchResult);
                            }
                        }
                        else
                        {
                            var domainOUs = lstSelectedDomainOUs;
                            if (domainOUs == null)
                                domainOUs = (from ou in IUser.UserPermissionOUs where ou.DomainId == domainId select ou.Guid).ToList();
                            if (domainOUs.Contains("1"))
                                domainOUs = new List<string> { "1" };
                            foreach (var ou in domainOUs)
                            {
                                try
                                {
                                    CommonManager commManager = new CommonManager(domainId, IUser);
                                    // The "1" entry uses the filter unchanged; any other entry
                                    // gets the lastknownparent clause as in the generic overload.
                                    // An entry that is not a Guid, or whose lookup fails, is
                                    // skipped by the empty catch. A Guid listed twice is searched
                                    // and mapped twice.
                                    var totalFilter = ou == "1" ? filter : filter.Substring(0, filter.Length - 1) + "(lastknownparent=" + commManager.GetDistinguishedName(new Guid(ou)) + "))";
                                    var psQuery = new ActiveDirectorySearcher(psaccess, totalFilter, mappedProperties.Keys.ToList());
                                    DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, totalFilter, mappedProperties.Keys.ToArray());
                                    dSearch.PageSize = 200000;
                                    dSearch.SearchScope = SearchScope.OneLevel;
                                    dSearch.Tombstone = true;
                                    SearchResultCollection distSearchRes = dSearch.FindAll();
                                    foreach (SearchResult searchResult in distSearchRes)
                                    {
                                        resultMapper.Map<object>(searchResult);
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                    // Undoes only a switch made for this domain, so the next domain starts again
                    // from the caller's setting.
                    if (impersonationSwitchedOn)
                    {
                        IUser.ImpersonationEnabled = false;
                    }
                }
                return dTableMapper.ResultMappedTable;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IUser.ImpersonationEnabled = impersonateUser;
            }
        }

        /// <summary>
        /// Single-domain variant for the manager's own DomainId, with no OU restriction and no
        /// change to impersonation.
        /// </summary>
        public SearchResultCollection DeletedObjects(string filter, List<string> propertiesToLoad)
        {
            SearchResultCollection dSearchRes = null;
            try
            {
                using (ActiveDirectoryAccess psaccess = new ActiveDirectoryAccess(DomainId, IUser))
                {
                    var path = psaccess.DirectoryEntry.Path;
                    path = path.Substring(0, path.LastIndexOf("/") + 1) + "cn=Deleted Objects," + path.Substring(path.LastIndexOf("/") + 1);
                    psaccess.DirectoryEntry.Path = path;
                    psaccess.DirectoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;
                    var psQuery = new ActiveDirectorySearcher(psaccess, filter, propertiesToLoad);
                    string[] retPropNames = null;
                    // A null propertiesToLoad is passed on as a null array rather than converted.
                    if (propertiesToLoad != null)
                        retPropNames = propertiesToLoad.ToArray();
                    var dSearch = new DirectorySearcher(psaccess.DirectoryEntry, filter, retPropNames) { PageSize = 200000, SearchScope = SearchScope.OneLevel, Tombstone = true };
                    dSearchRes = dSearch.FindAll();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return dSearchRes;
        }

        /// <summary>
        /// Counts matches under the same impersonation and OU rules as the DataTable overload. It
        /// sums FindAll counts across domains and OUs and returns the total as a string; OUs whose
        /// search fails add nothing, and no property list is loaded.
        /// </summary>
        public string DeletedObjectsCount(List<int> domainIds, string filter, List<string> lstSelectedDomainOUs = null)
        {
            int cnt = 0;
            var impersonateUser = IUser.ImpersonationEnabled;
            try
            {
                foreach (var domainId in domainIds)
                {
                    bool impersonationSwitchedOn = false;
                    if (IUser.UserGuid != "1" && !IUser.ImpersonationEnabled)
                    {
                        IUser.ImpersonationEnabled = true;
                        impersonationSwitchedOn = true;
                    }
                    using (ActiveDirectoryAccess psaccess = new ActiveDirectoryAccess(domainId, IUser))
                    {
                        var path = psaccess.DirectoryEntry.Path;
                        path = path.Substring(0, path.LastIndexOf("/") + 1) + "cn=Deleted Objects," + path.Substring(path.LastIndexOf("/") + 1);
                        psaccess.DirectoryEntry.Path = path;
                        psaccess.DirectoryEntry.AuthenticationType = AuthenticationTypes.Secure | AuthenticationTypes.FastBind;

                        if (impersonateUser && lstSelectedDomainOUs == null)
                        {
                            var psQuery = new ActiveDirectorySearcher(psaccess, filter);
                            DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, filter);
                            dSearch.PageSize = 200000;
                            dSearch.SearchScope = SearchScope.OneLevel;
                            dSearch.Tombstone = true;
                            SearchResultCollection distSearchRes = dSearch.FindAll();
                            cnt += distSearchRes.Count;
                        }
                        else
                        {
                            var domainOUs = lstSelectedDomainOUs;
                            if (domainOUs == null)
                                domainOUs = (from ou in IUser.UserPermissionOUs where ou.DomainId == domainId select ou.Guid).ToList();
                            // Here a "1" anywhere in the list means one unfiltered search and the
                            // other entries are ignored, matching the collapse in the DataTable
                            // overload.
                            if (domainOUs.Contains("1"))
                            {
                                var psQuery = new ActiveDirectorySearcher(psaccess, filter);
                                DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, filter);
                                dSearch.PageSize = 200000;
                                dSearch.SearchScope = SearchScope.OneLevel;
                                dSearch.Tombstone = true;
                                SearchResultCollection distSearchRes = dSearch.FindAll();
                                cnt += distSearchRes.Count;
                            }
                            else
                            {
                                foreach (var ou in domainOUs)
                                {
                                    try
                                    {
                                        CommonManager commManager = new CommonManager(domainId, IUser);
                                        // The filter is spliced as in the other overloads; two OUs
                                        // with 3 and 5 matches add 8 to cnt for this domain.
                                        var totalFilter = filter.Substring(0, filter.Length - 1) + "(lastknownparent=" + commManager.GetDistinguishedName(new Guid(ou)) + "))";
                                        var psQuery = new ActiveDirectorySearcher(psaccess, totalFilter);
                                        DirectorySearcher dSearch = new DirectorySearcher(psaccess.DirectoryEntry, totalFilter);
                                        dSearch.PageSize = 200000;
                                        dSearch.SearchScope = SearchScope.OneLevel;
                                        dSearch.Tombstone = true;
                                        SearchResultCollection distSearchRes = dSearch.FindAll();
                                        cnt += distSearchRes.Count;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }
                        }
                    }
                    if (impersonationSwitchedOn)
                    {
                        IUser.ImpersonationEnabled = false;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IUser.ImpersonationEnabled = impersonateUser;
            }
            return cnt.ToString();
        }
    }
}
