// Stand-in for System.Management.ManagementObjectSearcher (Mono's Get throws NotImplementedException): runs a
// WQL SELECT (WqlQuery) over the instances of a computer in the data file.
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// Runs a WQL query in a scope.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ObjectQuery query;

        /// <summary>
        /// Creates a searcher of a query on the local computer's root\CIMV2.
        /// </summary>
        public ManagementObjectSearcher(string queryString) : this(new ManagementScope(@"\\.\root\CIMV2"), new ObjectQuery(queryString))
        {
        }

        /// <summary>
        /// Creates a searcher of a query in a scope.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
            Options = new EnumerationOptions();
        }

        /// <summary>
        /// Enumeration options.
        /// </summary>
        public EnumerationOptions Options { get; set; }

        /// <summary>
        /// Runs the query; fails with "Invalid query " or "Invalid class " as WMI does.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            lock (WmiStore.Sync)
            {
                XmlElement computer = scope.Bind();
                WqlQuery wql = new WqlQuery(query.QueryString);
                WmiClass cls = scope.ClassOf(wql.ClassName);
                wql.Check(cls);
                ManagementObjectCollection result = new ManagementObjectCollection();
                foreach (XmlElement element in WmiStore.Instances(computer, cls))
                {
                    ManagementObject item = WmiStore.ToObject(element, scope);
                    if (wql.Matches(item))
                    {
                        wql.Project(item, cls);
                        result.Items.Add(item);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Releases the searcher; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
