// Stand-in for System.Management.ManagementBaseObject (Mono's indexer throws NotImplementedException): a
// WMI object, method parameters or an embedded object (Win32_SecurityDescriptor, Win32_ACE, Win32_Trustee)
// held in memory with typed property values.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// A WMI object: class name and typed properties.
    /// </summary>
    public class ManagementBaseObject : IDisposable
    {
        private readonly PropertyDataCollection properties = new PropertyDataCollection();

        internal ManagementBaseObject(string className, IEnumerable<KeyValuePair<string, string>> propertyTypes)
        {
            ClassName = className;
            if (propertyTypes != null)
            {
                foreach (KeyValuePair<string, string> p in propertyTypes)
                {
                    properties.Items.Add(new PropertyData(p.Key, p.Value, null));
                }
            }
        }

        /// <summary>
        /// The WMI class name (__PARAMETERS for method parameters); null for an empty object.
        /// </summary>
        internal string ClassName { get; set; }

        /// <summary>
        /// The object's properties.
        /// </summary>
        public virtual PropertyDataCollection Properties
        {
            get
            {
                return properties;
            }
        }

        /// <summary>
        /// Gets or sets a property value.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                return Properties[propertyName].Value;
            }
            set
            {
                Properties[propertyName].Value = value;
            }
        }

        /// <summary>
        /// Releases the object; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Replaces the properties by those of another object (same values, shared embedded objects).
        /// </summary>
        internal void CopyFrom(ManagementBaseObject other)
        {
            ClassName = other.ClassName;
            properties.Items.Clear();
            foreach (PropertyData p in other.Properties.Items)
            {
                properties.Items.Add(new PropertyData(p.Name, p.Type, p.Value));
            }
        }
    }
}
