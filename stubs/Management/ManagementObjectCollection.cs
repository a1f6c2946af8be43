// Stand-in for System.Management.ManagementObjectCollection: the result objects of a query or GetInstances,
// enumerated as ManagementBaseObject like the real collection.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// WMI objects returned by a query.
    /// </summary>
    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> items = new List<ManagementBaseObject>();

        internal ManagementObjectCollection()
        {
        }

        /// <summary>
        /// Number of objects.
        /// </summary>
        public int Count
        {
            get
            {
                return items.Count;
            }
        }

        internal List<ManagementBaseObject> Items
        {
            get
            {
                return items;
            }
        }

        /// <summary>
        /// Enumerates the objects.
        /// </summary>
        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(items);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Releases the collection; nothing is held.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Enumerator over the objects of a collection.
        /// </summary>
        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private readonly List<ManagementBaseObject> items;
            private int index = -1;

            internal ManagementObjectEnumerator(List<ManagementBaseObject> items)
            {
                this.items = items;
            }

            /// <summary>
            /// The current object.
            /// </summary>
            public ManagementBaseObject Current
            {
                get
                {
                    return items[index];
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            /// <summary>
            /// Moves to the next object.
            /// </summary>
            public bool MoveNext()
            {
                return ++index < items.Count;
            }

            /// <summary>
            /// Moves before the first object.
            /// </summary>
            public void Reset()
            {
                index = -1;
            }

            /// <summary>
            /// Releases the enumerator.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
