// Stand-in for System.DirectoryServices.Protocols.DirectoryAttributeModification (Mono's S.DS.P cannot
// send requests): one change of a ModifyRequest.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The values to add, delete (none: the whole attribute) or put in place of an attribute's.
    /// </summary>
    public class DirectoryAttributeModification : DirectoryAttribute
    {
        public DirectoryAttributeOperation Operation { get; set; }
    }
}
