using System.Reflection;
using DalsaTra.Attributes;
using DalsaTra.Extensions;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Reads the directory mapping of entity properties.
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// The directory attribute the property maps to, or null when it maps to none.
        /// </summary>
        public static string GetAttributeName(PropertyInfo property)
        {
            DirectoryPropertyAttribute attribute = property.GetAttribute<DirectoryPropertyAttribute>();
            return attribute == null ? null : attribute.Name;
        }
    }
}
