// Stand-in for System.DirectoryServices.DirectoryEntries (ADSI's container interface; Mono's Add ignores
// the class): the children of a DirectoryEntry.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// The direct children of an entry.
    /// </summary>
    public class DirectoryEntries : IEnumerable
    {
        private readonly DirectoryEntry parent;

        internal DirectoryEntries(DirectoryEntry parent)
        {
            this.parent = parent;
        }

        /// <summary>
        /// A new child, e.g. Add("CN=John", "user"); it exists once CommitChanges is called.
        /// </summary>
        public DirectoryEntry Add(string name, string schemaClassName)
        {
            return parent.NewChild(name, schemaClassName);
        }

        /// <summary>
        /// The child with the relative name, e.g. "CN=John", that is of the given class (null: any).
        /// Throws a COMException when there is none.
        /// </summary>
        public DirectoryEntry Find(string name, string schemaClassName)
        {
            if (parent.WinNT != null)
            {
                return parent.WinNT.Find(parent, name, schemaClassName);
            }
            DirectoryEntry child = parent.Child(name + "," + parent.Dn, null);
            child.RefreshCache();
            if (schemaClassName != null && !schemaClassName.Equals(child.SchemaClassName, StringComparison.OrdinalIgnoreCase))
            {
                child.Close();
                throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
            }
            return child;
        }

        /// <summary>
        /// The children, each with its attributes already read (one one-level paged search).
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            List<DirectoryEntry> children = new List<DirectoryEntry>();
            foreach (N.LdapEntry e in parent.Session.Search(parent.Dn, 1, "(objectClass=*)", null, 1000, null, out _))
            {
                children.Add(parent.Child(e.DN, e));
            }
            return children.GetEnumerator();
        }
    }
}
