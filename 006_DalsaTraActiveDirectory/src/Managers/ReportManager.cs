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
            PropertyInfo property = typeof(T).GetProperty("DomainName");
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
