// Stand-in for the ADSI COM interface ActiveDs.IADsUser (activeds.tlb), which has no counterpart off
// Windows: the account state of a user object, as DirectoryEntry.NativeObject hands it out.
namespace ActiveDs
{
    /// <summary>
    /// A user account of the directory.
    /// </summary>
    public interface IADsUser
    {
        /// <summary>
        /// Whether the account is disabled.
        /// </summary>
        bool AccountDisabled { get; }

        /// <summary>
        /// Whether the account is locked out by bad passwords.
        /// </summary>
        bool IsAccountLocked { get; }
    }
}
