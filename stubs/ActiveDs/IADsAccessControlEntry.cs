// Stand-in for the ADSI COM interface ActiveDs.IADsAccessControlEntry (activeds.tlb), which has no
// counterpart off Windows: one entry of an access control list.
namespace ActiveDs
{
    /// <summary>
    /// An access control entry: who (Trustee), what (AccessMask, ObjectType) and how it is inherited.
    /// </summary>
    public interface IADsAccessControlEntry
    {
        int AccessMask { get; set; }
        int AceType { get; set; }
        int AceFlags { get; set; }
        int Flags { get; set; }
        string ObjectType { get; set; }
        string InheritedObjectType { get; set; }
        string Trustee { get; set; }
    }
}
