// Stand-in for System.DirectoryServices.Protocols.DirectoryAttribute (Mono's S.DS.P cannot fill it): the
// values of one attribute of a SearchResultEntry.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// One attribute: its name as the server sent it and its values, byte[] for binary syntaxes
    /// (octet string, SID, security descriptor), else string.
    /// </summary>
    public class DirectoryAttribute : CollectionBase
    {
        internal DirectoryAttribute(string name, List<object> values)
        {
            Name = name;
            InnerList.AddRange(values);
        }

        /// <summary>
        /// An attribute without values (for a modification).
        /// </summary>
        public DirectoryAttribute()
        {
        }

        /// <summary>
        /// The attribute's name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Adds a value.
        /// </summary>
        public int Add(string value)
        {
            return InnerList.Add(value);
        }

        /// <summary>
        /// One value.
        /// </summary>
        public object this[int index]
        {
            get { return InnerList[index]; }
        }
    }
}
