/*
 * A plain property bag for an application user: credentials, domain and identity numbers, workflow
 * role and flags. It also holds the lists of permitted domains, roles and organizational units,
 * which stay null until set.
 */
using System.Collections.Generic;

namespace DalsaTra.Entities
{
    /// <summary>
    /// The application's user.
    /// </summary>
    public class User : IUser
    {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string UserDomainName { get; set; }
        public string UserGuid { get; set; }
        public string WorkflowRoleType { get; set; }
        public bool IsSuperAdmin { get; set; }
        public bool ImpersonationEnabled { get; set; }
        public int UserDomainControlId { get; set; }
        public int UserDomainId { get; set; }
        public int UserId { get; set; }
        public List<int> UserPermissionDomains { get; set; }
        public List<string> UserRoles { get; set; }
        public List<UserPermissionOU> UserPermissionOUs { get; set; }
    }
}
