// Part of the System.DirectoryServices stand-in (Mono's lacks members the code calls): the enums the
// code names, with the Windows values.
namespace System.DirectoryServices
{
    /// <summary>
    /// How an entry binds. Every bind here is an LDAP simple bind, whatever the flags.
    /// </summary>
    [Flags]
    public enum AuthenticationTypes
    {
        /// <summary>Secure authentication (Negotiate on Windows).</summary>
        Secure = 1,
        /// <summary>Bind without reading the object class first.</summary>
        FastBind = 32
    }

    /// <summary>
    /// The scope of a DirectorySearcher search.
    /// </summary>
    public enum SearchScope
    {
        /// <summary>The search root only.</summary>
        Base = 0,
        /// <summary>The direct children of the search root.</summary>
        OneLevel = 1,
        /// <summary>The search root and its whole subtree.</summary>
        Subtree = 2
    }

    /// <summary>
    /// The rights of an access mask of a directory object's access control entry.
    /// </summary>
    [Flags]
    public enum ActiveDirectoryRights
    {
        CreateChild = 1,
        DeleteChild = 2,
        ListChildren = 4,
        Self = 8,
        ReadProperty = 16,
        WriteProperty = 32,
        DeleteTree = 64,
        ListObject = 128,
        ExtendedRight = 256,
        Delete = 65536,
        ReadControl = 131072,
        GenericExecute = 131076,
        GenericWrite = 131112,
        GenericRead = 131220,
        WriteDacl = 262144,
        WriteOwner = 524288,
        GenericAll = 983551,
        Synchronize = 1048576,
        AccessSystemSecurity = 16777216
    }
}
