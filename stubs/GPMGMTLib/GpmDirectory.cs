// Part of the GPMGMTLib stand-in (the Group Policy Management COM library works on the domain
// controller as the program's Windows account, which does not exist here): the domain a GPM object
// works on, reached over LDAP through the System.DirectoryServices stand-in with the account of
// appSettings "WindowsUser" / "WindowsPassword".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;
using System.Linq;

namespace GPMGMTLib
{
    /// <summary>
    /// A domain on one domain controller: its naming context, where its GPOs live, and the entries
    /// and searches of that controller.
    /// </summary>
    internal class GpmDirectory
    {
        /// <summary>
        /// The attributes of a groupPolicyContainer that carry its settings (the policy files of
        /// SYSVOL are not kept by this stand-in).
        /// </summary>
        internal static readonly string[] SettingNames = { "flags", "versionNumber", "gPCMachineExtensionNames", "gPCUserExtensionNames", "gPCWQLFilter" };

        private readonly string server;

        /// <summary>
        /// The domain of the DNS name on the given controller ("" or null: the directory
        /// stand-in's default server).
        /// </summary>
        internal GpmDirectory(string server, string domainName)
        {
            this.server = string.IsNullOrEmpty(server) ? null : server;
            DomainName = domainName;
            DomainDn = string.Join(",", domainName.Split('.').Select(label => "DC=" + label));
        }

        /// <summary>
        /// The domain of the given controller's default naming context.
        /// </summary>
        internal GpmDirectory(string server)
        {
            this.server = string.IsNullOrEmpty(server) ? null : server;
            using (DirectoryEntry root = Entry(""))
            {
                DomainDn = (string)root.Properties["distinguishedName"].Value;
                DomainName = string.Join(".", DomainDn.Split(',').Select(rdn => rdn.Substring(rdn.IndexOf('=') + 1)));
            }
        }

        internal string DomainName { get; private set; }

        internal string DomainDn { get; private set; }

        /// <summary>
        /// CN=Policies,CN=System of the domain, the container of its groupPolicyContainer objects.
        /// </summary>
        internal string PoliciesDn
        {
            get { return "CN=Policies,CN=System," + DomainDn; }
        }

        /// <summary>
        /// The entry of a DN on the controller ("" for its default naming context).
        /// </summary>
        internal DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry("LDAP://" + (server == null ? "" : server + "/") + dn,
                ConfigurationManager.AppSettings["WindowsUser"], ConfigurationManager.AppSettings["WindowsPassword"]);
        }

        /// <summary>
        /// The objects below baseDn (subtree) that match the filter, with the given attributes.
        /// </summary>
        internal List<SearchResult> Search(string baseDn, string filter, params string[] attributes)
        {
            using (DirectoryEntry root = Entry(baseDn))
            using (DirectorySearcher searcher = new DirectorySearcher(root, filter, attributes))
            {
                return searcher.FindAll().Cast<SearchResult>().ToList();
            }
        }

        /// <summary>
        /// The GPO ids ("{GUID}", upper case) and options (1 link disabled, 2 enforced) of a gPLink
        /// value "[LDAP://cn={GUID},cn=policies,...;0][...]".
        /// </summary>
        internal static List<KeyValuePair<string, int>> Links(string gPLink)
        {
            List<KeyValuePair<string, int>> links = new List<KeyValuePair<string, int>>();
            foreach (string link in (gPLink ?? "").Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int start = link.IndexOf('{');
                int semi = link.LastIndexOf(';');
                if (start >= 0 && semi > start)
                {
                    links.Add(new KeyValuePair<string, int>(link.Substring(start, link.IndexOf('}', start) - start + 1).ToUpperInvariant(), int.Parse(link.Substring(semi + 1))));
                }
            }
            return links;
        }

        /// <summary>
        /// The DN of an object's parent.
        /// </summary>
        internal static string Parent(string dn)
        {
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\')
                {
                    i++;
                }
                else if (dn[i] == ',')
                {
                    return dn.Substring(i + 1);
                }
            }
            return "";
        }

        /// <summary>
        /// The first value of an attribute of a search result, or null.
        /// </summary>
        internal static object Value(SearchResult result, string attribute)
        {
            ResultPropertyValueCollection values = result.Properties[attribute];
            return values == null || values.Count == 0 ? null : values[0];
        }
    }
}
