// Part of the System.DirectoryServices stand-in (ADSI translates trustees through the domain
// controller): the names and SIDs of a security descriptor's trustees, looked up over LDAP
// (NTAccount.Translate does not reach a domain on this platform).
using System.Collections.Generic;
using System.Security.Principal;
using System.Text;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// Trustee names as ADSI gives them: "DOMAIN\sAMAccountName" for the domain's accounts,
    /// "BUILTIN\name" for its built-in groups, "NT AUTHORITY\name" or "Everyone" for the well-known
    /// principals, the SID string otherwise; names found are kept for the connection's life.
    /// </summary>
    internal static class SecurityPrincipals
    {
        /// <summary>
        /// The trustee name of a SID.
        /// </summary>
        internal static string NameOf(LdapSession session, SecurityIdentifier sid)
        {
            string key = sid.Value;
            string name;
            lock (session.Names)
            {
                if (session.Names.TryGetValue(key, out name))
                {
                    return name;
                }
            }
            byte[] bytes = new byte[sid.BinaryLength];
            sid.GetBinaryForm(bytes, 0);
            StringBuilder filter = new StringBuilder("(objectSid=");
            foreach (byte b in bytes)
            {
                filter.Append('\\').Append(b.ToString("x2"));
            }
            string sidFilter = filter.Append(')').ToString();
            List<N.LdapEntry> found = session.Search(session.RootDse("defaultNamingContext"), 2, "(&" + sidFilter + "(sAMAccountName=*))", new[] { "sAMAccountName" }, 0, null, out _);
            if (found.Count > 0)
            {
                name = (sid.Value.StartsWith("S-1-5-32-", StringComparison.Ordinal) ? "BUILTIN" : NetBiosName(session)) + "\\" + found[0].getAttribute("sAMAccountName").StringValue;
            }
            else
            {
                found = session.Search(WellKnownDn(session), 1, sidFilter, new[] { "cn" }, 0, null, out _);
                name = found.Count == 0 ? sid.Value : (sid.Value.StartsWith("S-1-5-", StringComparison.Ordinal) ? "NT AUTHORITY\\" : "") + found[0].getAttribute("cn").StringValue;
            }
            lock (session.Names)
            {
                session.Names[key] = name;
            }
            return name;
        }

        /// <summary>
        /// The SID of a trustee given as a SID string, "DOMAIN\name", "name@domain", a DN or a bare
        /// account name; unknown names fail as in ADSI.
        /// </summary>
        internal static SecurityIdentifier SidOf(LdapSession session, string trustee)
        {
            if (trustee.StartsWith("S-1-", StringComparison.OrdinalIgnoreCase))
            {
                return new SecurityIdentifier(trustee);
            }
            string baseDn = session.RootDse("defaultNamingContext");
            string account = trustee.Substring(trustee.IndexOf('\\') + 1);
            int scope = 2;
            string filter;
            if (trustee.Contains("="))
            {
                baseDn = trustee;
                scope = 0;
                filter = "(objectClass=*)";
            }
            else if (trustee.Contains("@"))
            {
                filter = "(userPrincipalName=" + trustee + ")";
            }
            else
            {
                filter = "(sAMAccountName=" + account + ")";
            }
            List<N.LdapEntry> found = session.Search(baseDn, scope, filter, new[] { "objectSid" }, 0, null, out _);
            if (found.Count == 0 && scope == 2 && !trustee.Contains("@"))
            {
                found = session.Search(WellKnownDn(session), 1, "(cn=" + account + ")", new[] { "objectSid" }, 0, null, out _);
            }
            if (found.Count == 0 || found[0].getAttribute("objectSid") == null)
            {
                throw new IdentityNotMappedException("No mapping between account names and security IDs was done: " + trustee);
            }
            return new SecurityIdentifier(LdapSession.Bytes(found[0].getAttribute("objectSid").ByteValue), 0);
        }

        /// <summary>
        /// The container of the well-known principals (Everyone, NT AUTHORITY\...) in the configuration partition.
        /// </summary>
        private static string WellKnownDn(LdapSession session)
        {
            return "CN=WellKnown Security Principals," + session.RootDse("configurationNamingContext");
        }

        private static string NetBiosName(LdapSession session)
        {
            string filter = "(&(objectClass=crossRef)(nCName=" + session.RootDse("defaultNamingContext") + "))";
            return session.Search(session.RootDse("configurationNamingContext"), 2, filter, new[] { "nETBIOSName" }, 0, null, out _)[0].getAttribute("nETBIOSName").StringValue;
        }
    }
}
