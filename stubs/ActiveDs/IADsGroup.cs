// Stand-in for the ADSI COM interface ActiveDs.IADsGroup (activeds.tlb), which has no counterpart off
// Windows: a group, as DirectoryEntry.NativeObject hands it out.
namespace ActiveDs
{
    /// <summary>
    /// A group of the directory or of a computer.
    /// </summary>
    public interface IADsGroup
    {
        /// <summary>
        /// Removes the member with that ADsPath.
        /// </summary>
        void Remove(string bstrItem);
    }
}
