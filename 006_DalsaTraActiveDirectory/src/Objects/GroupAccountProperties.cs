/*
 * Entry object bound to the directory type group, with no properties of its own.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("group")]
    public class GroupAccountProperties : EntryObject
    {

    }

}
