// Stand-in for the ADSI coclass ActiveDs.SecurityDescriptorClass (activeds.tlb), which has no
// counterpart off Windows: the security descriptor ADSI makes of an object's binary
// ntSecurityDescriptor, read and written here through System.Security.AccessControl. Trustee names
// and SIDs are translated by the functions the directory hands in (an LDAP lookup of objectSid).
using System;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ActiveDs
{
    /// <summary>
    /// A security descriptor: owner and discretionary list as names and entries; the group and the
    /// control flags are kept as read.
    /// </summary>
    public class SecurityDescriptorClass : SecurityDescriptor
    {
        internal const int InheritedAce = (int)AceFlags.Inherited;

        private readonly RawSecurityDescriptor raw;
        private readonly Func<SecurityIdentifier, string> nameOf;
        private readonly Func<string, SecurityIdentifier> sidOf;
        private object dacl;
        private string owner;
        private bool ownerSet;

        /// <summary>
        /// The descriptor of the binary form; nameOf gives a SID's trustee name, sidOf a name's SID
        /// (names are looked up on first use).
        /// </summary>
        public SecurityDescriptorClass(byte[] value, Func<SecurityIdentifier, string> nameOf, Func<string, SecurityIdentifier> sidOf)
        {
            raw = new RawSecurityDescriptor(value, 0);
            this.nameOf = nameOf;
            this.sidOf = sidOf;
        }

        public int Control
        {
            get { return (int)raw.ControlFlags; }
        }

        public object DiscretionaryAcl
        {
            get { return dacl ?? (dacl = ReadAcl()); }
            set { dacl = value; }
        }

        public string Owner
        {
            get { return ownerSet || raw.Owner == null ? owner : nameOf(raw.Owner); }
            set { owner = value; ownerSet = true; }
        }

        /// <summary>
        /// The binary form with the current owner and discretionary list.
        /// </summary>
        public byte[] GetBytes()
        {
            RawAcl list = new RawAcl(GenericAcl.AclRevisionDS, 0);
            foreach (IADsAccessControlEntry e in (IADsAccessControlList)DiscretionaryAcl)
            {
                list.InsertAce(list.Count, ToAce(e));
            }
            RawSecurityDescriptor sd = new RawSecurityDescriptor(raw.ControlFlags & ~ControlFlags.SystemAclPresent, ownerSet ? sidOf(owner) : raw.Owner, raw.Group, null, list);
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            return bytes;
        }

        private AccessControlListClass ReadAcl()
        {
            AccessControlListClass list = new AccessControlListClass();
            foreach (GenericAce ace in raw.DiscretionaryAcl ?? new RawAcl(GenericAcl.AclRevisionDS, 0))
            {
                QualifiedAce q = ace as QualifiedAce;
                if (q == null)
                {
                    continue;
                }
                ObjectAce o = q as ObjectAce;
                AccessControlEntryClass e = new AccessControlEntryClass
                {
                    AccessMask = q.AccessMask,
                    AceType = (q.AceQualifier == AceQualifier.AccessAllowed ? 0 : 1) + (o == null ? 0 : 5),
                    AceFlags = (int)q.AceFlags,
                    Flags = o == null ? 0 : (int)o.ObjectAceFlags,
                    Sid = q.SecurityIdentifier
                };
                if (o != null && (o.ObjectAceFlags & ObjectAceFlags.ObjectAceTypePresent) != 0)
                {
                    e.ObjectType = o.ObjectAceType.ToString("B").ToUpperInvariant();
                }
                if (o != null && (o.ObjectAceFlags & ObjectAceFlags.InheritedObjectAceTypePresent) != 0)
                {
                    e.InheritedObjectType = o.InheritedObjectAceType.ToString("B").ToUpperInvariant();
                }
                e.Trustee = e.SidName = nameOf(q.SecurityIdentifier);
                list.Entries.Add(e);
            }
            return list;
        }

        private GenericAce ToAce(IADsAccessControlEntry e)
        {
            AccessControlEntryClass read = e as AccessControlEntryClass;
            SecurityIdentifier sid = read != null && read.Sid != null && read.SidName == e.Trustee ? read.Sid : sidOf(e.Trustee);
            AceQualifier qualifier = e.AceType == 1 || e.AceType == 6 ? AceQualifier.AccessDenied : AceQualifier.AccessAllowed;
            if (e.AceType < 5)
            {
                return new CommonAce((AceFlags)e.AceFlags, qualifier, e.AccessMask, sid, false, null);
            }
            ObjectAceFlags flags = (ObjectAceFlags)e.Flags;
            Guid type = (flags & ObjectAceFlags.ObjectAceTypePresent) != 0 ? new Guid(e.ObjectType) : Guid.Empty;
            Guid inherited = (flags & ObjectAceFlags.InheritedObjectAceTypePresent) != 0 ? new Guid(e.InheritedObjectType) : Guid.Empty;
            return new ObjectAce((AceFlags)e.AceFlags, qualifier, e.AccessMask, sid, flags, type, inherited, false, null);
        }
    }
}
