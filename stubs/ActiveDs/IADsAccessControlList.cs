// Stand-in for the ADSI COM interface ActiveDs.IADsAccessControlList (activeds.tlb), which has no
// counterpart off Windows: the entries of a discretionary access control list.
using System.Collections;

namespace ActiveDs
{
    /// <summary>
    /// An access control list; enumerating it gives its entries.
    /// </summary>
    public interface IADsAccessControlList : IEnumerable
    {
        void AddAce(object pAccessControlEntry);
        void RemoveAce(object pAccessControlEntry);
    }
}
