// Stand-in for System.DirectoryServices.AccountManagement.UserPrincipal (not in Mono at all): a user
// account of a PrincipalContext; for the Machine context a local account of the computer in the WMI
// stand-in's data file (stubs/Management, LocalAccounts).
using System.Collections.Generic;
using System.Management;

namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// How FindByIdentity reads the identity value.
    /// </summary>
    public enum IdentityType
    {
        /// <summary>The account (logon) name.</summary>
        SamAccountName = 0
    }

    /// <summary>
    /// A user account.
    /// </summary>
    public class UserPrincipal
    {
        private UserPrincipal(string samAccountName)
        {
            SamAccountName = samAccountName;
        }

        internal string SamAccountName { get; private set; }

        /// <summary>
        /// The local account with the name (case ignored, as on Windows), or null.
        /// </summary>
        public static UserPrincipal FindByIdentity(PrincipalContext context, IdentityType identityType, string identityValue)
        {
            Dictionary<string, object> found = LocalAccounts.Find(context.Name, identityValue, "user");
            return found == null ? null : new UserPrincipal((string)found["Name"]);
        }
    }
}
