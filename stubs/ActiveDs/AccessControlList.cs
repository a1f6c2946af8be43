// Stand-in for the ADSI coclass interface ActiveDs.AccessControlList (activeds.tlb).
namespace ActiveDs
{
    /// <summary>
    /// An access control list, created as AccessControlListClass.
    /// </summary>
    public interface AccessControlList : IADsAccessControlList
    {
    }
}
