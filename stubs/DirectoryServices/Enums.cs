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
}
