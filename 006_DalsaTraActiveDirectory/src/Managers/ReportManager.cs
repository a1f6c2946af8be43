using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Linq;
using System.Reflection;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Helpers of the directory reports.
    /// </summary>
    public class ReportManager : BaseManager
    {
        public ReportManager()
        {
        }

        public ReportManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// The report's rows: each object matching the filter in the domains (below the OUs, by
        /// objectGUID, when given; only directly below them when oneLevel), mapped by the table
        /// mapper, whose columns are the attributes' columns when it names none itself.
        /// </summary>
        public DataTable GetReportData(string filter, Dictionary<string, string> attributes, List<int> domains, DalsaTra.Utils.IResultMapper resultMapper, List<string> ous, bool oneLevel)
        {
            DalsaTra.Utils.ResultTableMapper mapper = resultMapper as DalsaTra.Utils.ResultTableMapper ?? new ResultTableMapper();
            mapper.MappedProperties = mapper.MappedProperties ?? attributes;
            List<string> load = mapper.MappedProperties.Keys.Concat(mapper.AdditionalProperties.Values.Select(a => a.Key)).Distinct().ToList();
            foreach (int domainId in domains)
            {
                foreach (ActiveDirectorySearcher searcher in new SearchManager(domainId, IUser).GetResultCollection(filter, domainId, ous, load))
                {
                    using (searcher)
                    {
                        searcher.DirectorySearcher.SearchScope = oneLevel && ous != null && ous.Count > 0 ? SearchScope.OneLevel : SearchScope.Subtree;
                        foreach (SearchResult result in searcher.FindAll())
                        {
                            mapper.Map<DataRow>(result);
                        }
                    }
                }
            }
            return mapper.ResultMappedTable;
        }

        /// <summary>
        /// The report's objects: each object matching the filter in the domains (below the OUs
        /// when given), its attributes' values in the properties the attributes name.
        /// </summary>
        public IEnumerable<T> GetReportData<T>(string filter, Dictionary<string, string> attributes, List<int> domains, List<string> ous)
        {
            ReportObjectResultMapper mapper = new ReportObjectResultMapper { MappedProperties = attributes };
            List<T> items = new List<T>();
            foreach (int domainId in domains)
            {
                foreach (ActiveDirectorySearcher searcher in new SearchManager(domainId, IUser).GetResultCollection(filter, domainId, ous, attributes.Keys.ToList()))
                {
                    using (searcher)
                    {
                        items.AddRange(searcher.ParseSearchResults<T>(searcher.FindAll(), mapper));
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Writes the domain's friendly name into the DomainName property of the report objects
        /// that have none yet (those found in this domain).
        /// </summary>
        public static void FillDomainsinList<T>(ref List<T> items, int domainId)
        {
            FillDomainName(items, typeof(T).GetProperty("DomainName"), domainId);
        }

        /// <summary>
        /// Fills what a search cannot give the report objects: the domain's friendly name, into the
        /// property that mappedProperties names for "domainname" (objects that have none yet).
        /// </summary>
        public static List<T> FillAddionalProperties<T>(List<T> items, int domainId, Dictionary<string, string> mappedProperties)
        {
            string propertyName;
            if (mappedProperties.TryGetValue("domainname", out propertyName))
            {
                FillDomainName(items, typeof(T).GetProperty(propertyName), domainId);
            }
            return items;
        }

        private static void FillDomainName<T>(List<T> items, PropertyInfo property, int domainId)
        {
            if (property == null)
            {
                return;
            }
            string domainName = ValidValuesFinder.GetFriendlyDomainName(domainId);
            foreach (T item in items)
            {
                if (property.GetValue(item, null) == null)
                {
                    property.SetValue(item, domainName, null);
                }
            }
        }
    }
}
