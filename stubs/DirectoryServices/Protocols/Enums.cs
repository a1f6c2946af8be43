// Part of the System.DirectoryServices.Protocols stand-in (Mono's LdapConnection throws
// NotImplementedException): the enums the code names, with the Windows values.
namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// The scope of a SearchRequest.
    /// </summary>
    public enum SearchScope
    {
        /// <summary>The base object only.</summary>
        Base = 0,
        /// <summary>The direct children of the base.</summary>
        OneLevel = 1,
        /// <summary>The base and its whole subtree.</summary>
        Subtree = 2
    }

    /// <summary>
    /// Flags of the DirSync control.
    /// </summary>
    [Flags]
    public enum DirectorySynchronizationOptions : long
    {
        /// <summary>Return only the added and removed values of multi-valued attributes.</summary>
        IncrementalValues = unchecked((int)0x80000000)
    }

    /// <summary>
    /// How an asynchronous search hands out partial results.
    /// </summary>
    public enum PartialResultProcessing
    {
        /// <summary>All results come at the end.</summary>
        NoPartialResultSupport = 0
    }

    /// <summary>
    /// What a DirectoryAttributeModification does.
    /// </summary>
    public enum DirectoryAttributeOperation
    {
        /// <summary>Adds the values.</summary>
        Add = 0,
        /// <summary>Deletes the values, or the attribute when none are given.</summary>
        Delete = 1,
        /// <summary>Puts the values in place of the attribute's.</summary>
        Replace = 2
    }
}
