// Stand-in for the GPO collection of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: the GPOs a search found.
using System.Collections;
using System.Collections.Generic;

namespace GPMGMTLib
{
    /// <summary>
    /// GPOs, indexed from 1.
    /// </summary>
    public class GPMGPOCollection : IEnumerable
    {
        private readonly List<GPMGPO> items;

        internal GPMGPOCollection(List<GPMGPO> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>
        /// The GPO at a position from 1 to Count.
        /// </summary>
        public object this[int index]
        {
            get { return items[index - 1]; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
