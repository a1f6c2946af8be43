// Stand-in for System.DirectoryServices.Protocols.ModifyRequest (Mono's S.DS.P cannot send requests):
// an LDAP modify to send through LdapConnection.SendRequest.
using System.Collections.Generic;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// A modify of the object's attributes, with request controls.
    /// </summary>
    public class ModifyRequest
    {
        public ModifyRequest(string distinguishedName, params DirectoryAttributeModification[] modifications)
        {
            DistinguishedName = distinguishedName;
            Modifications = modifications;
            Controls = new List<DirectoryControl>();
        }

        internal string DistinguishedName { get; private set; }

        internal DirectoryAttributeModification[] Modifications { get; private set; }

        /// <summary>
        /// The request controls.
        /// </summary>
        public List<DirectoryControl> Controls { get; private set; }
    }
}
