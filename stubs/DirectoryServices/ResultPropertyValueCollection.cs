// Stand-in for System.DirectoryServices.ResultPropertyValueCollection (Mono's holds strings only): the
// values of one attribute of a SearchResult.
using System.Collections;
using System.Collections.Generic;

namespace System.DirectoryServices
{
    /// <summary>
    /// The values of one attribute: byte[], bool, int, long (LargeInteger), DateTime (UTC) or string.
    /// </summary>
    public class ResultPropertyValueCollection : ReadOnlyCollectionBase
    {
        internal ResultPropertyValueCollection(List<object> values)
        {
            InnerList.AddRange(values);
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
