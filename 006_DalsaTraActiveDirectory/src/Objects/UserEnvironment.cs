using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Environment tab of a user; it declares no properties of its own.
    /// </summary>
    [DirectoryType("User")]
    public class UserEnvironment : EntryObject
    {
    }
}
