// Stand-in for the ADSI coclass ActiveDs.AccessControlEntryClass (activeds.tlb), which has no
// counterpart off Windows: an access control entry as plain values; SecurityDescriptorClass turns it
// into and from the binary entry of a security descriptor.
using System.Security.Principal;

namespace ActiveDs
{
    /// <summary>
    /// An access control entry. Trustee is a name ("DOMAIN\name") or a SID string; ObjectType and
    /// InheritedObjectType are GUIDs in braces, used only when Flags says they are present.
    /// </summary>
    public class AccessControlEntryClass : AccessControlEntry
    {
        public int AccessMask { get; set; }
        public int AceType { get; set; }
        public int AceFlags { get; set; }
        public int Flags { get; set; }
        public string ObjectType { get; set; }
        public string InheritedObjectType { get; set; }
        public string Trustee { get; set; }

        /// <summary>
        /// The SID the entry was read with, valid while Trustee is still Sid's name.
        /// </summary>
        internal SecurityIdentifier Sid { get; set; }

        internal string SidName { get; set; }
    }
}
