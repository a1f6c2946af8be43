using System;
using System.Reflection;

namespace DalsaTra.Extensions
{
    /// <summary>
    /// Reflection helpers.
    /// </summary>
    public static class PropertyInfoExtensions
    {
        /// <summary>
        /// The property's attribute of type T (or derived from it), inherited ones included; null
        /// when there is none.
        /// </summary>
        public static T GetAttribute<T>(this PropertyInfo property) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(property, typeof(T), true);
        }
    }
}
