// Part of the System.Management.Automation stand-in: Office 365 as an in-memory service. A tenant is
// named by the domain of its administrator's user name and comes into being at its first sign-in,
// which sets the administrator's password; later sign-ins must give it. The MSOnline module's cmdlets
// (Connect-MsolService first) keep the tenant's users; Exchange Online's (from an imported remote
// session) see each of them as a mailbox.
using System.Collections.Generic;
using System.Linq;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// The Office 365 tenants: administrator passwords and users.
    /// </summary>
    internal static class Tenants
    {
        private static readonly Dictionary<string, string> passwords = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Dictionary<string, List<PSObject>> Users = new Dictionary<string, List<PSObject>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The tenant the credential signs in to ("admin@contoso.onmicrosoft.com": contoso.onmicrosoft.com),
        /// or null for a missing or wrong credential.
        /// </summary>
        internal static string SignIn(PSCredential credential)
        {
            if (credential == null || credential.UserName.IndexOf('@') <= 0)
            {
                return null;
            }
            string tenant = credential.UserName.Substring(credential.UserName.IndexOf('@') + 1);
            string password = credential.GetNetworkCredential().Password;
            lock (passwords)
            {
                string known;
                if (!passwords.TryGetValue(tenant, out known))
                {
                    passwords[tenant] = known = password;
                    Users[tenant] = new List<PSObject>();
                }
                return known == password ? tenant : null;
            }
        }
    }

    /// <summary>
    /// Connect-MsolService, New-MsolUser, Get-MsolUser (module MSOnline); Get-Mailbox (Exchange Online).
    /// </summary>
    internal static class OnlineCmdlets
    {
        internal static void Register()
        {
            Cmdlets.Add("MSOnline", "Connect-MsolService", "Credential", Connect);
            Cmdlets.Add("MSOnline", "New-MsolUser", "UserPrincipalName DisplayName FirstName LastName Password", NewUser);
            Cmdlets.Add("MSOnline", "Get-MsolUser", "UserPrincipalName", GetUser);
            Cmdlets.Add(Cmdlets.ExchangeOnline, "Get-Mailbox", "Identity", GetMailbox);
        }

        private static IEnumerable<object> Connect(CmdletCall call)
        {
            string tenant = Tenants.SignIn(call["Credential"] as PSCredential);
            if (tenant == null)
            {
                throw new RuntimeException("Authentication Error: Bad username or password.");
            }
            call.Runspace.State["MsolTenant"] = tenant;
            return new object[0];
        }

        private static IEnumerable<object> NewUser(CmdletCall call)
        {
            List<PSObject> users = Users(call);
            string upn = call.Text("UserPrincipalName");
            lock (users)
            {
                if (Find(users, upn) != null)
                {
                    throw new RuntimeException("User already exists. : " + upn);
                }
                PSObject user = Cmdlets.Record("UserPrincipalName", upn, "DisplayName", call.Text("DisplayName"), "FirstName", call.Text("FirstName"),
                    "LastName", call.Text("LastName"), "isLicensed", false, "ObjectId", Guid.NewGuid());
                users.Add(user);
                return new object[] { user };
            }
        }

        private static IEnumerable<object> GetUser(CmdletCall call)
        {
            List<PSObject> users = Users(call);
            lock (users)
            {
                if (call["UserPrincipalName"] == null)
                {
                    return users.ToList();
                }
                PSObject user = Find(users, call.Text("UserPrincipalName"));
                if (user == null)
                {
                    throw new RuntimeException("User Not Found.  User: " + call.Text("UserPrincipalName") + ".");
                }
                return new object[] { user };
            }
        }

        /// <summary>
        /// Exchange Online's mailboxes: the users of the session's tenant.
        /// </summary>
        private static IEnumerable<object> GetMailbox(CmdletCall call)
        {
            List<PSObject> users = Tenants.Users[call.Session.Tenant];
            lock (users)
            {
                return users.Where(u => call["Identity"] == null || call.Text("Identity").Equals((string)u.Properties["UserPrincipalName"].Value, StringComparison.OrdinalIgnoreCase))
                    .Select(u => Cmdlets.Record("Name", u.Properties["DisplayName"].Value, "Alias", ((string)u.Properties["UserPrincipalName"].Value).Split('@')[0],
                        "PrimarySmtpAddress", u.Properties["UserPrincipalName"].Value)).ToList();
            }
        }

        /// <summary>
        /// The users of the tenant the runspace signed in to.
        /// </summary>
        private static List<PSObject> Users(CmdletCall call)
        {
            string tenant;
            if (!call.Runspace.State.TryGetValue("MsolTenant", out tenant))
            {
                throw new RuntimeException("You must call the Connect-MsolService cmdlet before calling any other cmdlets.");
            }
            return Tenants.Users[tenant];
        }

        private static PSObject Find(List<PSObject> users, string upn)
        {
            return users.FirstOrDefault(u => upn.Equals((string)u.Properties["UserPrincipalName"].Value, StringComparison.OrdinalIgnoreCase));
        }
    }
}
