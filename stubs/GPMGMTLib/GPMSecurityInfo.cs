// Stand-in for the security information object of the Group Policy Management COM library
// GPMGMTLib (gpmgmt.dll), which has no counterpart off Windows: the permissions of a GPO, kept as
// the ADSI access control list of its groupPolicyContainer object (the ActiveDs stand-in).
using ActiveDs;

namespace GPMGMTLib
{
    /// <summary>
    /// A GPO's permissions as read; changes are written by GPMGPO.SetSecurityInfo.
    /// </summary>
    public class GPMSecurityInfo
    {
        internal GPMSecurityInfo(IADsAccessControlList acl)
        {
            Acl = acl;
        }

        /// <summary>
        /// The discretionary access control list of the GPO's security descriptor.
        /// </summary>
        internal IADsAccessControlList Acl { get; private set; }

        /// <summary>
        /// Adds a permission: for permGPOApply an entry allowing the trustee to read the GPO and one
        /// allowing it to apply the GPO.
        /// </summary>
        public void Add(GPMPermission permission)
        {
            int flags = permission.Inheritable ? (int)ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE : 0;
            Acl.AddAce(new AccessControlEntryClass { Trustee = permission.Trustee, AccessMask = GPMPermission.Read, AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED, AceFlags = flags });
            Acl.AddAce(new AccessControlEntryClass
            {
                Trustee = permission.Trustee,
                AccessMask = GPMPermission.ControlAccess,
                AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT,
                AceFlags = flags,
                Flags = (int)ADS_FLAGTYPE_ENUM.ADS_FLAG_OBJECT_TYPE_PRESENT,
                ObjectType = GPMPermission.ApplyGroupPolicy
            });
        }
    }
}
