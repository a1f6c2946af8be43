// Part of the System.Management.Automation stand-in: the directory, where Exchange keeps its
// organisation (configuration partition) and its recipients' mailbox attributes. The Exchange tools
// reach it as the account they run under, appSettings ExchangeAdminUser / ExchangeAdminPassword, on
// the session's preferred domain controller (Set-AdServerSettings) or the command's -DomainController,
// else on appSettings DirectoryServer or 127.0.0.1 (the System.DirectoryServices stand-in's default).
using System.Configuration;
using System.DirectoryServices;
using System.Linq;
using System.Security.AccessControl;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// Finding recipients and databases, and the mailbox attributes of a user.
    /// </summary>
    internal static class ExchangeDirectory
    {
        internal const string Rights = "msExchMailboxSecurityDescriptor";

        /// <summary>
        /// The object with the DN ("RootDSE" for the server's root) on the server (null: the default).
        /// </summary>
        internal static DirectoryEntry Open(string server, string dn)
        {
            return new DirectoryEntry("LDAP://" + (server == null ? "" : server + "/") + dn.Replace("/", "\\/"),
                ConfigurationManager.AppSettings["ExchangeAdminUser"], ConfigurationManager.AppSettings["ExchangeAdminPassword"]);
        }

        /// <summary>
        /// The server of an ADSI path "LDAP://server/DN", or null.
        /// </summary>
        internal static string ServerOf(string path)
        {
            string rest = path.Substring(path.IndexOf("://", StringComparison.Ordinal) + 3);
            int slash = rest.IndexOf('/');
            return slash > 0 && rest.IndexOf('=') > slash ? rest.Substring(0, slash) : null;
        }

        /// <summary>
        /// A naming context's DN (defaultNamingContext, configurationNamingContext) of the server.
        /// </summary>
        internal static string NamingContext(string server, string name)
        {
            using (DirectoryEntry root = Open(server, "RootDSE"))
            {
                return (string)root.Properties[name].Value;
            }
        }

        /// <summary>
        /// A user by GUID, DN, sAMAccountName (DOMAIN\ allowed), UPN, alias or name.
        /// </summary>
        internal static DirectoryEntry Recipient(string server, string identity)
        {
            Guid guid;
            string name = Escape(identity.Substring(identity.IndexOf('\\') + 1));
            string filter = Guid.TryParse(identity, out guid) ? "(objectGUID=" + string.Concat(guid.ToByteArray().Select(b => "\\" + b.ToString("x2"))) + ")"
                : "(|(distinguishedName=" + Escape(identity) + ")(sAMAccountName=" + name + ")(userPrincipalName=" + name + ")(mailNickname=" + name + ")(cn=" + name + "))";
            return Find(server, NamingContext(server, "defaultNamingContext"), "(&(objectClass=user)" + filter + ")", identity);
        }

        /// <summary>
        /// A mailbox database by DN or name.
        /// </summary>
        internal static DirectoryEntry Database(string server, string identity)
        {
            return Find(server, NamingContext(server, "configurationNamingContext"),
                "(&(objectClass=msExchPrivateMDB)(|(distinguishedName=" + Escape(identity) + ")(cn=" + Escape(identity) + ")))", identity);
        }

        /// <summary>
        /// Homes the user's mailbox on the database: homeMDB, and msExchHomeServerName from the
        /// database's owning server (into the entry's cache).
        /// </summary>
        internal static void Home(DirectoryEntry user, DirectoryEntry database)
        {
            user.Properties["homeMDB"].Value = database.Properties["distinguishedName"].Value;
            using (DirectoryEntry server = Open(ServerOf(database.Path), (string)database.Properties["msExchOwningServer"].Value))
            {
                user.Properties["msExchHomeServerName"].Value = server.Properties["legacyExchangeDN"].Value;
            }
        }

        /// <summary>
        /// Removes the user's mailbox attributes (from the entry's cache).
        /// </summary>
        internal static void Remove(DirectoryEntry user)
        {
            foreach (string name in new[] { "homeMDB", "msExchHomeServerName", "mailNickname", Rights })
            {
                user.Properties[name].Clear();
            }
        }

        /// <summary>
        /// The mailbox permissions; a user without any first gets Exchange's default, SELF with full
        /// access.
        /// </summary>
        internal static ActiveDs.SecurityDescriptor Permissions(DirectoryEntry user)
        {
            if (user.Properties[Rights].Value == null)
            {
                user.Properties[Rights].Value = DefaultRights();
                user.CommitChanges();
            }
            return (ActiveDs.SecurityDescriptor)user.Properties[Rights].Value;
        }

        internal static byte[] DefaultRights()
        {
            RawSecurityDescriptor sd = new RawSecurityDescriptor("O:PSG:PSD:(A;CI;CC;;;PS)");
            byte[] bytes = new byte[sd.BinaryLength];
            sd.GetBinaryForm(bytes, 0);
            return bytes;
        }

        internal static string Escape(string value)
        {
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29");
        }

        private static DirectoryEntry Find(string server, string baseDn, string filter, string identity)
        {
            using (DirectoryEntry root = Open(server, baseDn))
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter))
            {
                SearchResult found = searcher.FindOne();
                if (found == null)
                {
                    throw new RuntimeException("The operation couldn't be performed because object '" + identity + "' couldn't be found on '" + (server ?? ConfigurationManager.AppSettings["DirectoryServer"] ?? "127.0.0.1") + "'.");
                }
                return found.GetDirectoryEntry();
            }
        }
    }
}
