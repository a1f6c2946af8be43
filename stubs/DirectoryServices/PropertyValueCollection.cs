// Stand-in for System.DirectoryServices.PropertyValueCollection (Mono's writes only strings): the values
// of one attribute in a DirectoryEntry's cache, with the changes CommitChanges writes.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices
{
    /// <summary>
    /// The values of one attribute. Setting Value, an index or Clear replaces the attribute on commit;
    /// Add and Remove add or delete single values.
    /// </summary>
    public class PropertyValueCollection : CollectionBase
    {
        internal readonly List<object> Added = new List<object>();
        internal readonly List<object> Removed = new List<object>();

        internal PropertyValueCollection(string name, List<object> values)
        {
            PropertyName = name;
            InnerList.AddRange(values);
        }

        /// <summary>
        /// The attribute name.
        /// </summary>
        public string PropertyName { get; private set; }

        /// <summary>
        /// null for no value, the value for one, an object[] for several; set with an array for several.
        /// </summary>
        public object Value
        {
            get
            {
                return Count == 0 ? null : Count == 1 ? InnerList[0] : InnerList.ToArray();
            }
            set
            {
                InnerList.Clear();
                if (value is Array && !(value is byte[]))
                {
                    InnerList.AddRange((Array)value);
                }
                else if (value != null)
                {
                    InnerList.Add(value);
                }
                Replaced = true;
            }
        }

        /// <summary>
        /// One value.
        /// </summary>
        public object this[int index]
        {
            get { return InnerList[index]; }
            set { InnerList[index] = value; Replaced = true; }
        }

        /// <summary>
        /// Adds a value.
        /// </summary>
        public int Add(object value)
        {
            if (!Replaced && !Removed.Remove(value))
            {
                Added.Add(value);
            }
            return InnerList.Add(value);
        }

        /// <summary>
        /// Removes a value.
        /// </summary>
        public void Remove(object value)
        {
            InnerList.Remove(value);
            if (!Replaced && !Added.Remove(value))
            {
                Removed.Add(value);
            }
        }

        /// <summary>
        /// Whether the attribute has the value.
        /// </summary>
        public bool Contains(object value)
        {
            return InnerList.Contains(value);
        }

        /// <summary>
        /// True when the whole attribute is to be replaced.
        /// </summary>
        internal bool Replaced { get; private set; }

        /// <summary>
        /// Clear replaces the attribute with nothing, i.e. deletes it.
        /// </summary>
        protected override void OnClearComplete()
        {
            Replaced = true;
        }
    }
}
