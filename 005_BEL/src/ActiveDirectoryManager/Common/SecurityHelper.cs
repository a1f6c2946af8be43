using DalsaTra.Entities;

namespace ActiveDirectoryManager.Common
{
    /// <summary>
    /// Rules of the console users' rights.
    /// </summary>
    public class SecurityHelper
    {
        /// <summary>
        /// Whether the user's changes go to the directory at once: true for super administrators
        /// and users without a workflow role; a user with a workflow role files requests instead.
        /// </summary>
        public static bool IsADOperation(IUser iUser)
        {
            return iUser.IsSuperAdmin || string.IsNullOrEmpty(iUser.WorkflowRoleType);
        }
    }
}
