using System.Collections.Generic;
using System.Reflection;
using DalsaTra.ActiveDirectory.Utils;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Helpers of the directory reports.
    /// </summary>
    public class ReportManager
    {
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
