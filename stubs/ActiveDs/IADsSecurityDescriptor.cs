// Stand-in for the ADSI COM interface ActiveDs.IADsSecurityDescriptor (activeds.tlb), which has no
// counterpart off Windows: an object's security descriptor (ntSecurityDescriptor).
namespace ActiveDs
{
    /// <summary>
    /// A security descriptor: its owner, its discretionary access control list and its control
    /// flags (0x1000: the list inherits no entries from the parent).
    /// </summary>
    public interface IADsSecurityDescriptor
    {
        int Control { get; }
        object DiscretionaryAcl { get; set; }
        string Owner { get; set; }
    }
}
