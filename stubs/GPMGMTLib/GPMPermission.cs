// Stand-in for the permission object of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: a trustee and what it may do with a GPO.
namespace GPMGMTLib
{
    /// <summary>
    /// A permission to add to a GPO's security information.
    /// </summary>
    public class GPMPermission
    {
        /// <summary>
        /// The right of applying group policy (an extended right).
        /// </summary>
        internal const string ApplyGroupPolicy = "{EDACFD8F-FFB3-11D1-B41D-00A0C968F939}";

        /// <summary>
        /// Read control, list contents, read properties, list object.
        /// </summary>
        internal const int Read = 0x20094;

        /// <summary>
        /// Control access: the right of an extended right's object entry.
        /// </summary>
        internal const int ControlAccess = 0x100;

        internal GPMPermission(string trustee, bool inheritable)
        {
            Trustee = trustee;
            Inheritable = inheritable;
        }

        /// <summary>
        /// "DOMAIN\name", a DN or a SID string.
        /// </summary>
        internal string Trustee { get; private set; }

        /// <summary>
        /// Whether the entries are inherited by the GPO's child containers.
        /// </summary>
        internal bool Inheritable { get; private set; }
    }
}
