using System.Collections.Generic;

namespace DalsaTra.Entities
{
    /// <summary>
    /// The signed-in user of the application, or an identity built for a directory task. With
    /// ImpersonationEnabled the directory is reached with the stored domain controller account,
    /// else with the user's own name and password.
    /// </summary>
    public interface IUser
    {
        string UserName { get; set; }
        string Password { get; set; }
        /// <summary>
        /// The friendly (DNS) name of the user's domain.
        /// </summary>
        string UserDomainName { get; set; }
        /// <summary>
        /// objectGUID of the user's account; "1" is the built-in super admin.
        /// </summary>
        string UserGuid { get; set; }
        string WorkflowRoleType { get; set; }
        bool IsSuperAdmin { get; set; }
        bool ImpersonationEnabled { get; set; }
        int UserDomainControlId { get; set; }
        int UserDomainId { get; set; }
        int UserId { get; set; }
        List<int> UserPermissionDomains { get; set; }
        List<string> UserRoles { get; set; }
        /// <summary>
        /// The OUs the user may manage; null when the user is not restricted to OUs.
        /// </summary>
        List<UserPermissionOU> UserPermissionOUs { get; set; }
    }
}
