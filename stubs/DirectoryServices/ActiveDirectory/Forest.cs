// Stand-in for System.DirectoryServices.ActiveDirectory.Forest (Mono's throws NotImplementedException):
// the forest of a domain controller, read from its RootDSE and the crossRef objects under CN=Partitions.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// An Active Directory forest: its name and domains.
    /// </summary>
    public class Forest
    {
        private Forest(string name, List<Domain> domains)
        {
            Name = name;
            Domains = domains.AsReadOnly();
        }

        /// <summary>
        /// The DNS name of the forest root domain.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The domains of the forest.
        /// </summary>
        public ReadOnlyCollection<Domain> Domains { get; private set; }

        /// <summary>
        /// The forest of the domain controller the context names.
        /// </summary>
        public static Forest GetForest(DirectoryContext context)
        {
            LdapSession s = context.Open();
            try
            {
                string root = s.RootDse("rootDomainNamingContext");
                string name = LdapSession.DnsName(root);
                List<Domain> domains = new List<Domain>();
                string filter = "(&(objectClass=crossRef)(systemFlags:1.2.840.113556.1.4.803:=2))";
                foreach (N.LdapEntry e in s.Search("CN=Partitions," + s.RootDse("configurationNamingContext"), 1, filter, new[] { "nCName", "dnsRoot" }, 1000, null, out _))
                {
                    string dns = e.getAttribute("dnsRoot").StringValue;
                    domains.Add(new Domain(dns));
                    if (e.getAttribute("nCName").StringValue.Equals(root, StringComparison.OrdinalIgnoreCase))
                    {
                        name = dns;
                    }
                }
                return new Forest(name, domains);
            }
            finally
            {
                s.Close();
            }
        }
    }
}
