// Stand-in for System.Management.PropertyDataCollection: the properties of a WMI object by name
// (case-insensitive, as in WMI); an unknown name fails with "Not found ".
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
    /// <summary>
    /// The properties of a WMI object.
    /// </summary>
    public class PropertyDataCollection
    {
        private readonly List<PropertyData> items = new List<PropertyData>();

        internal PropertyDataCollection()
        {
        }

        /// <summary>
        /// The property of that name.
        /// </summary>
        public virtual PropertyData this[string propertyName]
        {
            get
            {
                PropertyData result = Find(propertyName);
                if (result == null)
                {
                    throw new ManagementException("Not found ");
                }
                return result;
            }
        }

        /// <summary>
        /// All properties, in class order.
        /// </summary>
        internal List<PropertyData> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// The property of that name, or null.
        /// </summary>
        internal PropertyData Find(string name)
        {
            return items.FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }
    }
}
