// Part of the System.DirectoryServices stand-in (ADSI's COM objects do not exist here): the IADsUser
// that DirectoryEntry.NativeObject gives for a user object, read from its attributes over LDAP.
namespace System.DirectoryServices
{
    /// <summary>
    /// ActiveDs.IADsUser of a user entry: disabled from userAccountControl, locked from the
    /// directory's computed lockout state (lockoutTime within the domain's lockout duration).
    /// </summary>
    internal class AdsUser : ActiveDs.IADsUser
    {
        private const string Computed = "msDS-User-Account-Control-Computed";
        private readonly DirectoryEntry entry;

        internal AdsUser(DirectoryEntry entry)
        {
            this.entry = entry;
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
