using System;
using System.Collections.Generic;
using System.Reflection;
using DalsaTra.Utils;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Base of the directory entities. Property setters report their attribute through
    /// NotifyPropertyChanged, so that only the attributes set (or cleared) since the entity was
    /// created or loaded are written back.
    /// </summary>
    public abstract class EntryObject
    {
        private readonly Dictionary<string, bool> changedProperties = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> primaryKeyAttributes = new List<string>();
        private readonly Dictionary<string, object> customAttributes = new Dictionary<string, object>();

        /// <summary>
        /// Names of the properties that identify the object.
        /// </summary>
        public List<string> PrimaryKeyAttributes
        {
            get { return primaryKeyAttributes; }
        }

        /// <summary>
        /// Values of the domain's custom attributes, by attribute name.
        /// </summary>
        public Dictionary<string, object> CustomAttributes
        {
            get { return customAttributes; }
        }

        /// <summary>
        /// The entity's own type.
        /// </summary>
        public Type ElementType
        {
            get { return GetType(); }
        }

        /// <summary>
        /// The attributes set since creation or loading; the value is true when the attribute is
        /// to be cleared.
        /// </summary>
        internal Dictionary<string, bool> ChangedProperties
        {
            get { return changedProperties; }
        }

        /// <summary>
        /// Records that the attribute was set, or cleared when isNull is true.
        /// </summary>
        protected void NotifyPropertyChanged(string ldapAttributeName, bool isNull)
        {
            changedProperties[ldapAttributeName] = isNull;
        }

        /// <summary>
        /// Forgets the recorded changes (after loading from the directory).
        /// </summary>
        internal void ClearChanges()
        {
            changedProperties.Clear();
        }

        /// <summary>
        /// The value of the relative name of a new object: the property mapped to cn.
        /// </summary>
        internal virtual string GetCnValue()
        {
            foreach (PropertyInfo property in ElementType.GetProperties())
            {
                if ("cn".Equals(AttributeHelper.GetAttributeName(property), StringComparison.OrdinalIgnoreCase))
                {
                    return Convert.ToString(property.GetValue(this, null));
                }
            }
            return null;
        }
    }
}
