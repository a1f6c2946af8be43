// Stand-in for System.DirectoryServices.AccountManagement.PrincipalContext (not in Mono at all): where
// principals are looked up. Machine means a computer's local accounts, kept in the WMI stand-in's data file.
namespace System.DirectoryServices.AccountManagement
{
    /// <summary>
    /// The store of a PrincipalContext.
    /// </summary>
    public enum ContextType
    {
        /// <summary>The local accounts of a computer.</summary>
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
        public PrincipalContext(ContextType contextType) : this(contextType, null)
        {
        }

        /// <summary>
        /// A context of the given type on the named computer (null: this computer).
        /// </summary>
        public PrincipalContext(ContextType contextType, string name)
        {
            ContextType = contextType;
            Name = name;
        }

        internal ContextType ContextType { get; private set; }

        internal string Name { get; private set; }

        /// <summary>
        /// Nothing to free.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
