// Stand-in for System.DirectoryServices.Protocols.DirSyncRequestControl (Mono's S.DS.P cannot send it):
// the AD DirSync control, OID 1.2.840.113556.1.4.841.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// Asks for the changes since the cookie (all objects when the cookie is null).
    /// Value: SEQUENCE { flags INTEGER, maxAttributeCount INTEGER (1048576), cookie OCTET STRING }.
    /// </summary>
    public class DirSyncRequestControl : DirectoryControl
    {
        private readonly byte[] cookie;
        private readonly DirectorySynchronizationOptions option;

        /// <summary>
        /// A critical DirSync control with the cookie of the last response and the flags.
        /// </summary>
        public DirSyncRequestControl(byte[] cookie, DirectorySynchronizationOptions option) : base("1.2.840.113556.1.4.841", null, true)
        {
            this.cookie = cookie ?? new byte[0];
            this.option = option;
        }

        internal override Novell.Directory.Ldap.LdapControl ToLdap(bool plain)
        {
            Value = Ber.Sequence(plain ? 0 : (int)(long)option, 1048576, cookie);
            return base.ToLdap(plain);
        }
    }
}
