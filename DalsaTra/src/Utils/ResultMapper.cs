using System;
using System.DirectoryServices;
using System.Globalization;
using System.Reflection;
using DalsaTra.Attributes;
using DalsaTra.Extensions;

namespace DalsaTra.Utils
{
    /// <summary>
    /// Maps a search result to a new object: each writable property with a DirectoryProperty
    /// attribute gets the values of that attribute, converted to the property's type. A property
    /// whose attribute the result does not hold keeps its default.
    /// </summary>
    public class ResultMapper : IResultMapper
    {
        public T Map<T>(SearchResult result)
        {
            return (T)Map(typeof(T), result);
        }

        /// <summary>
        /// Creates an object of the type (parameterless constructor) and maps its properties.
        /// </summary>
        public object Map(Type type, SearchResult result)
        {
            object mappedObject = Activator.CreateInstance(type);
            foreach (PropertyInfo property in type.GetProperties())
            {
                if (property.CanWrite)
                {
                    MapProperty(mappedObject, property, result);
                }
            }
            return mappedObject;
        }

        protected virtual void MapProperty(object mappedObject, PropertyInfo property, SearchResult result)
        {
            DirectoryPropertyAttribute attribute = property.GetAttribute<DirectoryPropertyAttribute>();
            if (attribute != null)
            {
                MapProperty(mappedObject, property, attribute, result);
            }
        }

        protected void MapProperty(object mappedObject, PropertyInfo property, DirectoryPropertyAttribute attribute, SearchResult result)
        {
            if (!attribute.WriteOnly)
            {
                SetValue(mappedObject, property, result.Properties[attribute.Name]);
            }
        }

        /// <summary>
        /// Sets the property from the attribute's values: an array property takes them all, any
        /// other the first; no value leaves the property as it is.
        /// </summary>
        protected static void SetValue(object mappedObject, PropertyInfo property, ResultPropertyValueCollection values)
        {
            if (values.Count == 0)
            {
                return;
            }
            Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value;
            if (type.IsArray && type != typeof(byte[]))
            {
                Array array = Array.CreateInstance(type.GetElementType(), values.Count);
                for (int i = 0; i < values.Count; i++)
                {
                    array.SetValue(ToType(values[i], type.GetElementType()), i);
                }
                value = array;
            }
            else
            {
                value = ToType(values[0], type);
            }
            property.SetValue(mappedObject, value, null);
        }

        /// <summary>
        /// A directory value as the given type; 16 bytes (objectGUID, schemaIDGUID) give a Guid or
        /// its string.
        /// </summary>
        protected static object ToType(object value, Type type)
        {
            byte[] bytes = value as byte[];
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (bytes != null && bytes.Length == 16 && (type == typeof(Guid) || type == typeof(string)))
            {
                return type == typeof(Guid) ? (object)new Guid(bytes) : new Guid(bytes).ToString();
            }
            if (type == typeof(Guid))
            {
                return new Guid(value.ToString());
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
