// Stand-in for System.Management.PropertyData: one property of a WMI object; a value set is converted to
// the property's CIM type as WMI does (e.g. the text "2032127" into a uint32, "" fails).
namespace System.Management
{
    /// <summary>
    /// A property of a WMI object.
    /// </summary>
    public class PropertyData
    {
        private object value;

        internal PropertyData(string name, string type, object value)
        {
            Name = name;
            Type = type;
            this.value = value;
        }

        /// <summary>
        /// Property name.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// CIM type code of the property (see WmiClass).
        /// </summary>
        internal string Type { get; private set; }

        /// <summary>
        /// Property value; null when not set.
        /// </summary>
        public object Value
        {
            get
            {
                return value;
            }
            set
            {
                this.value = WmiClass.Convert(Type, value);
            }
        }
    }
}
