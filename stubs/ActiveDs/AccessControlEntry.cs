// Stand-in for the ADSI coclass interface ActiveDs.AccessControlEntry (activeds.tlb).
namespace ActiveDs
{
    /// <summary>
    /// An access control entry, created as AccessControlEntryClass.
    /// </summary>
    public interface AccessControlEntry : IADsAccessControlEntry
    {
    }
}
