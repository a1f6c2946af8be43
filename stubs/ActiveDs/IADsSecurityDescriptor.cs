// Stand-in for the ADSI COM interface ActiveDs.IADsSecurityDescriptor (activeds.tlb), which has no
// counterpart off Windows: an object's security descriptor (ntSecurityDescriptor).
namespace ActiveDs
{
    /// <summary>
    /// A security descriptor: its owner and its discretionary access control list.
    /// </summary>
    public interface IADsSecurityDescriptor
    {
        object DiscretionaryAcl { get; set; }
        string Owner { get; set; }
    }
}
