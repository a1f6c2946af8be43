// Stand-in for System.DirectoryServices.ActiveDirectory.ActiveDirectorySchemaProperty (Mono's namespace
// is not implemented): an attributeSchema object of the schema partition.
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// A schema attribute.
    /// </summary>
    public class ActiveDirectorySchemaProperty
    {
        private const string Syntaxes = "2.5.5.3/27 2.5.5.4/20 2.5.5.6/18 2.5.5.12/64 2.5.5.10/4 2.5.5.15/66 2.5.5.9/2 2.5.5.16/65 2.5.5.8/1 2.5.5.2/6 "
            + "2.5.5.11/24 2.5.5.11/23 2.5.5.1/127 2.5.5.7/127 2.5.5.14/127 2.5.5.9/10 2.5.5.5/22 2.5.5.5/19 2.5.5.17/4 - - 2.5.5.13/127 2.5.5.10/127";

        internal ActiveDirectorySchemaProperty(N.LdapEntry e)
        {
            Name = e.getAttribute("lDAPDisplayName").StringValue;
            N.LdapAttribute description = e.getAttribute("description");
            Description = description == null ? null : description.StringValue;
            IsSingleValued = Flag(e, "isSingleValued");
            IsDefunct = Flag(e, "isDefunct");
            string key = e.getAttribute("attributeSyntax").StringValue + "/" + e.getAttribute("oMSyntax").StringValue;
            Syntax = (ActiveDirectorySyntax)Array.IndexOf(Syntaxes.Split(' '), key);
        }

        /// <summary>
        /// The lDAPDisplayName.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The description attribute of the attributeSchema object.
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// Whether the attribute holds one value only.
        /// </summary>
        public bool IsSingleValued { get; private set; }

        /// <summary>
        /// Whether the attribute is defunct.
        /// </summary>
        public bool IsDefunct { get; private set; }

        /// <summary>
        /// The syntax.
        /// </summary>
        public ActiveDirectorySyntax Syntax { get; private set; }

        /// <summary>
        /// The name.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        private static bool Flag(N.LdapEntry e, string name)
        {
            N.LdapAttribute a = e.getAttribute(name);
            return a != null && a.StringValue.Equals("TRUE", StringComparison.OrdinalIgnoreCase);
        }
    }
}
