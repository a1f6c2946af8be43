// Stand-in for System.DirectoryServices.Protocols.DirectoryControl (Mono's S.DS.P cannot send requests):
// an LDAP control of a request or a response.
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// An LDAP control: its OID, criticality and BER value.
    /// </summary>
    public class DirectoryControl
    {
        internal DirectoryControl(string type, byte[] value, bool isCritical)
        {
            Type = type;
            Value = value;
            IsCritical = isCritical;
        }

        internal string Type { get; private set; }

        internal byte[] Value { get; set; }

        internal bool IsCritical { get; private set; }

        /// <summary>
        /// The control as Novell sends it; plain leaves out flags the server may reject.
        /// </summary>
        internal virtual N.LdapControl ToLdap(bool plain)
        {
            return LdapSession.Control(Type, IsCritical, Value);
        }
    }
}
