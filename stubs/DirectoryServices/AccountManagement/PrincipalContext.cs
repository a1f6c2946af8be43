// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext (not in Mono at all): where
// principals are looked up. Machine means this computer's local accounts, on Linux /etc/passwd.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The store of a PrincipalContext.
    /// </summary>
    public enum ContextType
    {
        /// <summary>The local accounts of this computer.</summary>
        Machine = 0
    }

    /// <summary>
    /// The store in which principals are found.
    /// </summary>
    public class PrincipalContext : IDisposable
    {
        /// <summary>
        /// A context of the given type on this computer.
        /// </summary>
        public PrincipalContext(ContextType contextType)
        {
            ContextType = contextType;
        }

        internal ContextType ContextType { get; private set; }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
