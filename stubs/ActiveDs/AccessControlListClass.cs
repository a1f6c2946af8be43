// Stand-in for the ADSI coclass ActiveDs.AccessControlListClass (activeds.tlb), which has no
// counterpart off Windows: the entries of an access control list, in order.
using System;
using System.Collections;
using System.Collections.Generic;

namespace ActiveDs
{
    /// <summary>
    /// An access control list. New entries go before the inherited ones, as explicit entries stand
    /// in a canonical list; enumeration runs over a copy, so entries may be removed meanwhile.
    /// </summary>
    public class AccessControlListClass : AccessControlList
    {
        internal readonly List<IADsAccessControlEntry> Entries = new List<IADsAccessControlEntry>();

        public void AddAce(object pAccessControlEntry)
        {
            int i = Entries.FindIndex(e => (e.AceFlags & SecurityDescriptorClass.InheritedAce) != 0);
            Entries.Insert(i < 0 ? Entries.Count : i, (IADsAccessControlEntry)pAccessControlEntry);
        }

        /// <summary>
        /// Removes the entry, or the first one with the same values.
        /// </summary>
        public void RemoveAce(object pAccessControlEntry)
        {
            IADsAccessControlEntry ace = (IADsAccessControlEntry)pAccessControlEntry;
            int i = Entries.IndexOf(ace);
            if (i < 0)
            {
                i = Entries.FindIndex(e => e.AccessMask == ace.AccessMask && e.AceType == ace.AceType && e.AceFlags == ace.AceFlags
                    && e.Flags == ace.Flags && string.Equals(e.Trustee, ace.Trustee, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(e.ObjectType, ace.ObjectType, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(e.InheritedObjectType, ace.InheritedObjectType, StringComparison.OrdinalIgnoreCase));
            }
            if (i >= 0)
            {
                Entries.RemoveAt(i);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Entries.ToArray().GetEnumerator();
        }
    }
}
