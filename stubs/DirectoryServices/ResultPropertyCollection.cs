// Stand-in for System.DirectoryServices.ResultPropertyCollection (Mono's returns null for missing names
// and strings for binary values): the attributes of a SearchResult.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices
{
    /// <summary>
    /// The attributes of a search result, keyed by lower-case name as on Windows; a missing name gives
    /// an empty collection.
    /// </summary>
    public class ResultPropertyCollection : DictionaryBase
    {
        internal ResultPropertyCollection()
        {
        }

        /// <summary>
        /// The values of an attribute (empty when absent).
        /// </summary>
        public ResultPropertyValueCollection this[string name]
        {
            get
            {
                return (ResultPropertyValueCollection)InnerHashtable[name.ToLowerInvariant()] ?? new ResultPropertyValueCollection(new List<object>());
            }
        }

        /// <summary>
        /// The lower-case names of the attributes.
        /// </summary>
        public ICollection PropertyNames
        {
            get { return Dictionary.Keys; }
        }

        /// <summary>
        /// Whether the result has the attribute.
        /// </summary>
        public bool Contains(string propertyName)
        {
            return InnerHashtable.Contains(propertyName.ToLowerInvariant());
        }

        internal void Add(string name, List<object> values)
        {
            InnerHashtable[name.ToLowerInvariant()] = new ResultPropertyValueCollection(values);
        }
    }
}
