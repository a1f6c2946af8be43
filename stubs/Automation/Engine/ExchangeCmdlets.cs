// Part of the System.Management.Automation stand-in: the Exchange management snap-in's cmdlets that
// the code runs, acting where Exchange keeps that data in the directory: a user's mailbox attributes
// (homeMDB, msExchHomeServerName, mailNickname, msExchMailboxSecurityDescriptor), dynamic distribution
// groups. Moves complete at once; a disabled mailbox stays in its database, disconnected, for
// Connect-Mailbox (in memory).
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// Enable-Mailbox, Disable-Mailbox, Connect-Mailbox, Get-Mailbox, New-MoveRequest, Move-Mailbox
    /// (Exchange 2007), Add-MailboxPermission, New-DynamicDistributionGroup, Set-AdServerSettings.
    /// </summary>
    internal static class ExchangeCmdlets
    {
        /// <summary>
        /// The disconnected mailboxes: display name (the user's cn) and database DN.
        /// </summary>
        private static readonly List<KeyValuePair<string, string>> Disconnected = new List<KeyValuePair<string, string>>();

        /// <summary>
        /// Exchange's mailbox rights (AccessRights) as access mask bits.
        /// </summary>
        private static readonly Dictionary<string, int> AccessRights = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "FullAccess", 0x1 }, { "SendAs", 0x2 }, { "ExternalAccount", 0x4 }, { "DeleteItem", 0x10000 },
            { "ReadPermission", 0x20000 }, { "ChangePermission", 0x40000 }, { "ChangeOwner", 0x80000 }
        };

        internal static void Register()
        {
            string snapIn = Cmdlets.ExchangeSnapIn;
            Cmdlets.Add(snapIn, "Enable-Mailbox", "Identity Database Alias DomainController", EnableMailbox);
            Cmdlets.Add(snapIn, "Disable-Mailbox", "Identity DomainController", DisableMailbox);
            Cmdlets.Add(snapIn, "Connect-Mailbox", "Identity Database User Alias DomainController", ConnectMailbox);
            Cmdlets.Add(snapIn, "Get-Mailbox", "Identity Database DomainController", GetMailbox);
            Cmdlets.Add(snapIn, "New-MoveRequest", "Identity TargetDatabase DomainController", MoveMailbox);
            Cmdlets.Add(snapIn, "Move-Mailbox", "Identity TargetDatabase DomainController", MoveMailbox);
            Cmdlets.Add(snapIn, "Add-MailboxPermission", "Identity User AccessRights DomainController !Deny", AddMailboxPermission);
            // Exchange's New-DynamicDistributionGroup also accepts IncludedRecipients and its
            // conditional parameters in place of RecipientFilter, as the error message further
            // down mentions. Only these five parameters are registered here, so this stub always
            // needs a RecipientFilter.
            Cmdlets.Add(snapIn, "New-DynamicDistributionGroup", "Name Alias OrganizationalUnit RecipientFilter DomainController", NewDynamicDistributionGroup);
            // Exchange's Set-AdServerSettings has further parameters, such as ViewEntireForest and
            // RecipientViewRoot. This stub accepts only PreferredServer and keeps it in the
            // runspace's state.
            Cmdlets.Add(snapIn, "Set-AdServerSettings", "PreferredServer", SetAdServerSettings);
        }

        private static IEnumerable<object> EnableMailbox(CmdletCall call)
        {
            string server = Server(call);
            using (DirectoryEntry user = ExchangeDirectory.Recipient(server, call.Text("Identity")))
            using (DirectoryEntry database = ExchangeDirectory.Database(server, call.Text("Database")))
            {
                Attach(call, user, database);
                return new object[] { MailboxRecord(user) };
            }
        }

        /// <summary>
        /// Gives the user, who must have none, a mailbox in the database under -Alias (else its
        /// sAMAccountName) with Exchange's default permissions.
        /// </summary>
        private static void Attach(CmdletCall call, DirectoryEntry user, DirectoryEntry database)
        {
            if (user.Properties["homeMDB"].Value != null)
            {
                throw new RuntimeException("The user '" + user.Properties["cn"].Value + "' already has a mailbox.");
            }
            ExchangeDirectory.Home(user, database);
            user.Properties["mailNickname"].Value = call.Text("Alias") ?? user.Properties["sAMAccountName"].Value;
            user.Properties[ExchangeDirectory.Rights].Value = ExchangeDirectory.DefaultRights();
            user.CommitChanges();
        }

        private static IEnumerable<object> DisableMailbox(CmdletCall call)
        {
            using (DirectoryEntry user = Mailbox(call))
            {
                lock (Disconnected)
                {
                    // Exchange purges a disconnected mailbox after the database's retention
                    // period. This list instead keeps the entry until Connect-Mailbox takes it,
                    // and the static list is shared by every runspace in the process.
                    Disconnected.Add(new KeyValuePair<string, string>((string)user.Properties["cn"].Value, (string)user.Properties["homeMDB"].Value));
                }
                ExchangeDirectory.Remove(user);
                user.CommitChanges();
                return new object[0];
            }
        }

        /// <summary>
        /// Connects the disconnected mailbox (-Identity, its display name) of the database to the
        /// user, who must have none.
        /// </summary>
        private static IEnumerable<object> ConnectMailbox(CmdletCall call)
        {
            string server = Server(call);
            using (DirectoryEntry database = ExchangeDirectory.Database(server, call.Text("Database")))
            using (DirectoryEntry user = ExchangeDirectory.Recipient(server, call.Text("User")))
            {
                KeyValuePair<string, string> mailbox = new KeyValuePair<string, string>(call.Text("Identity"), (string)database.Properties["distinguishedName"].Value);
                lock (Disconnected)
                {
                    if (!Disconnected.Contains(mailbox))
                    {
                        throw new RuntimeException("The disconnected mailbox '" + mailbox.Key + "' doesn't exist in the database '" + database.Properties["cn"].Value + "'.");
                    }
                    Attach(call, user, database);
                    Disconnected.Remove(mailbox);
                }
                return new object[] { MailboxRecord(user) };
            }
        }

        private static IEnumerable<object> GetMailbox(CmdletCall call)
        {
            string server = Server(call);
            if (call["Identity"] != null)
            {
                using (DirectoryEntry user = Mailbox(call))
                {
                    return new object[] { MailboxRecord(user) };
                }
            }
            // Without Identity, Exchange's Get-Mailbox returns at most 1000 mailboxes unless
            // ResultSize says otherwise. This stub has no ResultSize and returns every user whose
            // homeMDB matches.
            string filter = "(&(objectClass=user)(homeMDB=" + (call["Database"] == null ? "*" : ExchangeDirectory.Escape(DatabaseDn(server, call.Text("Database")))) + "))";
            using (DirectoryEntry root = ExchangeDirectory.Open(server, ExchangeDirectory.NamingContext(server, "defaultNamingContext")))
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter))
            {
                return searcher.FindAll().Cast<SearchResult>().Select(r => { using (DirectoryEntry user = r.GetDirectoryEntry()) { return MailboxRecord(user); } }).ToList();
            }
        }

        /// <summary>
        /// New-MoveRequest and Exchange 2007's Move-Mailbox: the mailbox moves to the target database.
        /// </summary>
        private static IEnumerable<object> MoveMailbox(CmdletCall call)
        {
            using (DirectoryEntry user = Mailbox(call))
            using (DirectoryEntry database = ExchangeDirectory.Database(Server(call), call.Text("TargetDatabase")))
            {
                if (database.Properties["distinguishedName"].Value.Equals(user.Properties["homeMDB"].Value))
                {
                    throw new RuntimeException("The mailbox '" + user.Properties["cn"].Value + "' is already in the target database '" + database.Properties["cn"].Value + "'.");
                }
                ExchangeDirectory.Home(user, database);
                user.CommitChanges();
                // Exchange's New-MoveRequest returns a request that starts out queued and moves
                // the mailbox later. Here the record always reports Completed.
                return new object[] { Cmdlets.Record("DisplayName", user.Properties["cn"].Value, "Status", "Completed", "TargetDatabase", database.Properties["cn"].Value) };
            }
        }

        /// <summary>
        /// Allows (or with -Deny denies) the user the rights on the mailbox.
        /// </summary>
        private static IEnumerable<object> AddMailboxPermission(CmdletCall call)
        {
            int mask = 0;
            foreach (object right in call["AccessRights"] as IEnumerable<object> ?? new[] { call["AccessRights"] })
            {
                int bits;
                if (!AccessRights.TryGetValue(Convert.ToString(right), out bits))
                {
                    throw new RuntimeException("Cannot bind parameter 'AccessRights'. Cannot convert value \"" + right + "\" to type \"Microsoft.Exchange.Management.RecipientTasks.MailboxRights\".");
                }
                mask |= bits;
            }
            using (DirectoryEntry user = Mailbox(call))
            {
                ActiveDs.SecurityDescriptor rights = ExchangeDirectory.Permissions(user);
                ActiveDs.AccessControlList acl = (ActiveDs.AccessControlList)rights.DiscretionaryAcl;
                acl.AddAce(new ActiveDs.AccessControlEntryClass
                {
                    Trustee = call.Text("User"),
                    AccessMask = mask,
                    AceType = call["Deny"] is bool && (bool)call["Deny"] ? (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_DENIED : (int)ActiveDs.ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED,
                    AceFlags = (int)ActiveDs.ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE
                });
                rights.DiscretionaryAcl = acl;
                user.Properties[ExchangeDirectory.Rights].Value = rights;
                user.CommitChanges();
                return new object[] { Cmdlets.Record("Identity", user.Properties["cn"].Value, "User", call.Text("User"), "AccessRights", call["AccessRights"], "Deny", call["Deny"] ?? false) };
            }
        }

        /// <summary>
        /// A dynamic distribution group in the organizational unit (DN or name; the Users container by
        /// default) with the recipient filter.
        /// </summary>
        private static IEnumerable<object> NewDynamicDistributionGroup(CmdletCall call)
        {
            string server = Server(call);
            if (call["RecipientFilter"] == null)
            {
                throw new RuntimeException("You must specify either the RecipientFilter parameter or the IncludedRecipients parameter.");
            }
            string domain = ExchangeDirectory.NamingContext(server, "defaultNamingContext");
            string ou = call.Text("OrganizationalUnit") ?? "CN=Users," + domain;
            if (!ou.Contains("="))
            {
                using (DirectoryEntry root = ExchangeDirectory.Open(server, domain))
                using (DirectorySearcher searcher = new DirectorySearcher(root, "(&(objectClass=organizationalUnit)(ou=" + ExchangeDirectory.Escape(ou) + "))"))
                {
                    SearchResult found = searcher.FindOne();
                    if (found == null)
                    {
                        throw new RuntimeException("The organizational unit '" + ou + "' was not found. Please make sure you have typed it correctly.");
                    }
                    ou = (string)found.Properties["distinguishedName"][0];
                }
            }
            using (DirectoryEntry parent = ExchangeDirectory.Open(server, ou))
            using (DirectoryEntry group = parent.Children.Add("CN=" + call.Text("Name"), "msExchDynamicDistributionList"))
            {
                string alias = call.Text("Alias") ?? call.Text("Name").Replace(" ", "");
                group.Properties["mailNickname"].Value = alias;
                group.Properties["msExchQueryFilter"].Value = call.Text("RecipientFilter");
                group.CommitChanges();
                return new object[] { Cmdlets.Record("Name", call.Text("Name"), "Alias", alias, "RecipientFilter", call.Text("RecipientFilter"), "DistinguishedName", "CN=" + call.Text("Name") + "," + ou) };
            }
        }

        /// <summary>
        /// Makes the domain controller the one the session's later commands use.
        /// </summary>
        private static IEnumerable<object> SetAdServerSettings(CmdletCall call)
        {
            string server = call.Text("PreferredServer");
            try
            {
                ExchangeDirectory.NamingContext(server, "defaultNamingContext");
            }
            catch (Exception e)
            {
                throw new RuntimeException("The domain controller '" + server + "' couldn't be contacted: " + e.Message, e);
            }
            call.Runspace.State["PreferredServer"] = server;
            return new object[0];
        }

        private static string Server(CmdletCall call)
        {
            string preferred;
            return call.Text("DomainController") ?? (call.Runspace.State.TryGetValue("PreferredServer", out preferred) ? preferred : null);
        }

        /// <summary>
        /// The user of -Identity, which must have a mailbox.
        /// </summary>
        private static DirectoryEntry Mailbox(CmdletCall call)
        {
            DirectoryEntry user = ExchangeDirectory.Recipient(Server(call), call.Text("Identity"));
            if (user.Properties["homeMDB"].Value == null)
            {
                string name = (string)user.Properties["cn"].Value;
                user.Dispose();
                throw new RuntimeException("The operation couldn't be performed because '" + name + "' isn't a mailbox user.");
            }
            return user;
        }

        private static PSObject MailboxRecord(DirectoryEntry user)
        {
            string database = (string)user.Properties["homeMDB"].Value;
            string server = (string)user.Properties["msExchHomeServerName"].Value;
            return Cmdlets.Record("Name", user.Properties["cn"].Value, "Alias", user.Properties["mailNickname"].Value,
                "Database", database.Substring(3, database.IndexOf(',') - 3), "ServerName", server == null ? null : server.Substring(server.LastIndexOf('=') + 1),
                "DistinguishedName", user.Properties["distinguishedName"].Value);
        }

        private static string DatabaseDn(string server, string identity)
        {
            using (DirectoryEntry database = ExchangeDirectory.Database(server, identity))
            {
                return (string)database.Properties["distinguishedName"].Value;
            }
        }
    }
}
