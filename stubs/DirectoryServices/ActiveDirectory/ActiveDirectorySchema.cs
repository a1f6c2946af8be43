// Stand-in for System.DirectoryServices.ActiveDirectory.ActiveDirectorySchema (Mono's namespace is not
// implemented): the schema partition of a domain controller, read once with two paged searches.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// The schema of a forest: its classSchema and attributeSchema objects.
    /// </summary>
    public class ActiveDirectorySchema
    {
        private readonly DirectoryContext context;
        private Dictionary<string, N.LdapEntry> classes;
        private Dictionary<string, ActiveDirectorySchemaProperty> properties;

        private ActiveDirectorySchema(DirectoryContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// The schema of the domain controller the context names (read on first use).
        /// </summary>
        public static ActiveDirectorySchema GetSchema(DirectoryContext context)
        {
            // The real GetSchema connects to the target at once and throws
            // ActiveDirectoryObjectNotFoundException when it cannot. This stub contacts nothing
            // until FindClass, so connection errors surface there instead.
            return new ActiveDirectorySchema(context);
        }

        /// <summary>
        /// The class with the lDAPDisplayName; a COMException when there is none.
        /// </summary>
        public ActiveDirectorySchemaClass FindClass(string ldapDisplayName)
        {
            Load();
            if (!classes.ContainsKey(ldapDisplayName))
            {
                // The real FindClass reports a missing class with
                // ActiveDirectoryObjectNotFoundException rather than this COMException.
                throw new COMException("There is no such object on the server.", unchecked((int)0x80072030));
            }
            string name = classes[ldapDisplayName].getAttribute("lDAPDisplayName").StringValue;
            return new ActiveDirectorySchemaClass(name, Collect(name, "mustContain"), Collect(name, "mayContain"));
        }

        private List<ActiveDirectorySchemaProperty> Collect(string className, string kind)
        {
            List<ActiveDirectorySchemaProperty> found = new List<ActiveDirectorySchemaProperty>();
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Queue<string> todo = new Queue<string>();
            todo.Enqueue(className);
            while (todo.Count > 0)
            {
                string c = todo.Dequeue();
                N.LdapEntry e;
                if (!seen.Add("class:" + c) || !classes.TryGetValue(c, out e))
                {
                    continue;
                }
                foreach (string attr in new[] { "system" + char.ToUpper(kind[0]) + kind.Substring(1), kind })
                {
                    foreach (string p in Values(e, attr))
                    {
                        if (seen.Add(p) && properties.ContainsKey(p))
                        {
                            found.Add(properties[p]);
                        }
                    }
                }
                foreach (string attr in new[] { "subClassOf", "auxiliaryClass", "systemAuxiliaryClass" })
                {
                    foreach (string super in Values(e, attr))
                    {
                        todo.Enqueue(super);
                    }
                }
            }
            return found;
        }

        private void Load()
        {
            if (classes != null)
            {
                return;
            }
            LdapSession s = context.Open();
            try
            {
                string schemaNc = s.RootDse("schemaNamingContext");
                properties = new Dictionary<string, ActiveDirectorySchemaProperty>(StringComparer.OrdinalIgnoreCase);
                string[] attrs = { "lDAPDisplayName", "attributeSyntax", "oMSyntax", "isSingleValued", "isDefunct", "description" };
                foreach (N.LdapEntry e in s.Search(schemaNc, 1, "(objectClass=attributeSchema)", attrs, 1000, null, out _))
                {
                    ActiveDirectorySchemaProperty p = new ActiveDirectorySchemaProperty(e);
                    properties[p.Name] = p;
                }
                Dictionary<string, N.LdapEntry> found = new Dictionary<string, N.LdapEntry>(StringComparer.OrdinalIgnoreCase);
                attrs = new[] { "lDAPDisplayName", "subClassOf", "auxiliaryClass", "systemAuxiliaryClass", "mustContain", "systemMustContain", "mayContain", "systemMayContain" };
                foreach (N.LdapEntry e in s.Search(schemaNc, 1, "(objectClass=classSchema)", attrs, 1000, null, out _))
                {
                    found[e.getAttribute("lDAPDisplayName").StringValue] = e;
                }
                classes = found;
            }
            finally
            {
                s.Close();
            }
        }

        private static string[] Values(N.LdapEntry e, string name)
        {
            N.LdapAttribute a = e.getAttribute(name);
            return a == null ? new string[0] : a.StringValueArray;
        }
    }
}
