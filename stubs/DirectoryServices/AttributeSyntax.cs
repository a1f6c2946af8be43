// Part of the System.DirectoryServices stand-in (Mono's returns every value as a string): converts LDAP
// values to the .NET types ADSI gives, by the attribute's syntax read once per server from the schema.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// attributeSyntax of every attribute of a server's schema, and the value conversions by syntax.
    /// </summary>
    internal static class AttributeSyntax
    {
        private static readonly Dictionary<string, Dictionary<string, string>> servers = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The attributeSyntax OID of an attribute ("member;range=1-1" counts as "member"), or null.
        /// </summary>
        internal static string Of(LdapSession session, string attribute)
        {
            Dictionary<string, string> map;
            lock (servers)
            {
                if (!servers.TryGetValue(session.Server, out map))
                {
                    map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string schemaNc = session.RootDse("schemaNamingContext");
                    foreach (N.LdapEntry e in session.Search(schemaNc, 1, "(objectClass=attributeSchema)", new[] { "lDAPDisplayName", "attributeSyntax" }, 1000, null, out _))
                    {
                        map[e.getAttribute("lDAPDisplayName").StringValue] = e.getAttribute("attributeSyntax").StringValue;
                    }
                    servers[session.Server] = map;
                }
            }
            int semi = attribute.IndexOf(';');
            string syntax;
            return map.TryGetValue(semi < 0 ? attribute : attribute.Substring(0, semi), out syntax) ? syntax : null;
        }

        /// <summary>
        /// The values of an LDAP attribute as ADSI types: byte[] for octet strings and SIDs, bool, int,
        /// DateTime (UTC), LargeInteger and SecurityDescriptor objects (long and byte[] when largeAsLong,
        /// as in search results), else string.
        /// </summary>
        internal static List<object> Convert(LdapSession session, N.LdapAttribute attribute, bool largeAsLong)
        {
            string syntax = Of(session, attribute.Name);
            List<object> values = new List<object>();
            foreach (byte[] raw in LdapSession.Values(attribute))
            {
                string text = IsBinary(syntax) ? null : Encoding.UTF8.GetString(raw);
                switch (syntax)
                {
                    case "2.5.5.15":
                        values.Add(largeAsLong ? raw : (object)new ActiveDs.SecurityDescriptorClass(raw, sid => SecurityPrincipals.NameOf(session, sid), name => SecurityPrincipals.SidOf(session, name)));
                        break;
                    case "2.5.5.10":
                    case "2.5.5.17":
                        values.Add(raw);
                        break;
                    case "2.5.5.8":
                        values.Add(text.Equals("TRUE", StringComparison.OrdinalIgnoreCase));
                        break;
                    case "2.5.5.9":
                        values.Add(int.Parse(text, CultureInfo.InvariantCulture));
                        break;
                    case "2.5.5.16":
                        long l = long.Parse(text, CultureInfo.InvariantCulture);
                        values.Add(largeAsLong ? (object)l : new ActiveDs.LargeIntegerClass(l));
                        break;
                    case "2.5.5.11":
                        string format = text.Length > 13 && text[12] != 'Z' ? "yyyyMMddHHmmss" : "yyMMddHHmmss";
                        values.Add(DateTime.SpecifyKind(DateTime.ParseExact(text.Substring(0, format.Length), format, CultureInfo.InvariantCulture), DateTimeKind.Utc));
                        break;
                    default:
                        values.Add(text);
                        break;
                }
            }
            return values;
        }

        /// <summary>
        /// Whether values of the syntax are bytes: octet string, security descriptor, SID.
        /// </summary>
        internal static bool IsBinary(string syntax)
        {
            return syntax == "2.5.5.10" || syntax == "2.5.5.15" || syntax == "2.5.5.17";
        }

        /// <summary>
        /// A .NET value as LDAP bytes.
        /// </summary>
        internal static byte[] ToLdap(object value)
        {
            if (value is byte[])
            {
                return (byte[])value;
            }
            if (value is ActiveDs.SecurityDescriptorClass)
            {
                return ((ActiveDs.SecurityDescriptorClass)value).GetBytes();
            }
            if (value is bool)
            {
                return Encoding.UTF8.GetBytes((bool)value ? "TRUE" : "FALSE");
            }
            if (value is DateTime)
            {
                DateTime d = (DateTime)value;
                return Encoding.UTF8.GetBytes((d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".0Z");
            }
            if (value is Guid)
            {
                return ((Guid)value).ToByteArray();
            }
            ActiveDs.LargeInteger large = value as ActiveDs.LargeInteger;
            if (large != null)
            {
                value = ((long)large.HighPart << 32) | (uint)large.LowPart;
            }
            return Encoding.UTF8.GetBytes(System.Convert.ToString(value, CultureInfo.InvariantCulture));
        }
    }
}
