// Part of the System.DirectoryServices stand-in (ADSI's COM objects do not exist here): the IADsUser
// that DirectoryEntry.NativeObject gives for a user object, read from its attributes over LDAP, with
// the Terminal Services extension (TSUSEREXLib.ADsTSUserEx) that ADSI adds to it.
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// ActiveDs.IADsUser of a user entry: disabled from userAccountControl, locked from the
    /// directory's computed lockout state (lockoutTime within the domain's lockout duration); its
    /// Terminal Services settings in the entry's userParameters.
    /// </summary>
    internal class AdsUser : TSUSEREXLib.ADsTSUserExClass, ActiveDs.IADsUser
    {
        private const string Computed = "msDS-User-Account-Control-Computed";
        private readonly DirectoryEntry entry;

        internal AdsUser(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// The bytes of userParameters: a value set here and not yet committed, else the
        /// directory's value unconverted (Samba keeps the Terminal Services data as the bytes
        /// written through SAMR and refuses writes of it over LDAP).
        /// </summary>
        protected override byte[] UserParameters
        {
            get
            {
                byte[] pending = entry.Properties["userParameters"].Value as byte[];
                if (pending != null)
                {
                    return pending;
                }
                N.LdapAttribute stored = entry.Session.Search(entry.Dn, 0, "(objectClass=*)", new[] { "userParameters" }, 0, null, out _)[0].getAttribute("userParameters");
                return stored == null ? null : LdapSession.Values(stored)[0];
            }
            set { entry.Properties["userParameters"].Value = value; }
        }

        public bool AccountDisabled
        {
            get { return ((int)entry.Properties["userAccountControl"].Value & 0x2) != 0; }
        }

        public bool IsAccountLocked
        {
            get
            {
                entry.RefreshCache(new[] { Computed });
                return ((int)entry.Properties[Computed].Value & 0x10) != 0;
            }
        }
    }
}
