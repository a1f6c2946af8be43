// Stand-in for System.Management.Automation.PSObject (Windows PowerShell, which has no counterpart on
// this platform): an object of a pipeline's output with its properties.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management.Automation
{
    /// <summary>
    /// A pipeline object: a .NET object, whose public properties are its properties, or a custom object
    /// (a list of named values), which reads as "@{Name=value; ...}" like PowerShell's PSCustomObject.
    /// </summary>
    public class PSObject
    {
        private readonly List<PSPropertyInfo> properties;

        /// <summary>
        /// Wraps a .NET object.
        /// </summary>
        public PSObject(object obj)
        {
            BaseObject = obj;
            properties = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0)
                .Select(p => new PSPropertyInfo(p.Name, p.GetValue(obj, null))).ToList();
        }

        /// <summary>
        /// A custom object with the named values, in order.
        /// </summary>
        internal PSObject(IEnumerable<KeyValuePair<string, object>> values)
        {
            properties = values.Select(v => new PSPropertyInfo(v.Key, v.Value)).ToList();
        }

        /// <summary>
        /// The wrapped object; null for a custom object.
        /// </summary>
        public object BaseObject { get; private set; }

        /// <summary>
        /// The properties, by name.
        /// </summary>
        public PSMemberInfoCollection<PSPropertyInfo> Properties
        {
            get { return new PSMemberInfoCollection<PSPropertyInfo>(properties); }
        }

        public override string ToString()
        {
            return BaseObject != null ? BaseObject.ToString() : "@{" + string.Join("; ", properties.Select(p => p.Name + "=" + Text(p.Value))) + "}";
        }

        private static string Text(object value)
        {
            IEnumerable list = value as IEnumerable;
            return list != null && !(value is string) ? string.Join(" ", list.Cast<object>()) : Convert.ToString(value);
        }
    }

    /// <summary>
    /// A property of a PSObject.
    /// </summary>
    public class PSPropertyInfo
    {
        internal PSPropertyInfo(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// The members of a PSObject; the indexer gives the one of that name (any case), or null.
    /// </summary>
    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        private readonly List<T> members;

        internal PSMemberInfoCollection(IEnumerable<T> members)
        {
            this.members = members.ToList();
        }

        public T this[string name]
        {
            get { return members.FirstOrDefault(m => string.Equals(m.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
