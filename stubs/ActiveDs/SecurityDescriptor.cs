// Stand-in for the ADSI coclass interface ActiveDs.SecurityDescriptor (activeds.tlb).
namespace ActiveDs
{
    /// <summary>
    /// A security descriptor as DirectoryEntry hands out ntSecurityDescriptor.
    /// </summary>
    public interface SecurityDescriptor : IADsSecurityDescriptor
    {
    }
}
