// Stand-in for System.DirectoryServices.ActiveDirectory.DirectoryContext (Mono's ActiveDirectory namespace
// throws NotImplementedException): names the domain controller and credentials to ask.
namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// The kind of target a DirectoryContext names.
    /// </summary>
    public enum DirectoryContextType
    {
        /// <summary>A domain controller, "host" or "host:port".</summary>
        DirectoryServer = 2
    }

    /// <summary>
    /// A domain controller and the credentials of the simple bind to it.
    /// </summary>
    public class DirectoryContext
    {
        /// <summary>
        /// The context of a server with a user (UPN, DN, DOMAIN\user or bare name) and password.
        /// </summary>
        public DirectoryContext(DirectoryContextType contextType, string name, string username, string password)
        {
            Name = name;
            UserName = username;
            Password = password;
        }

        internal string Name { get; private set; }

        internal string UserName { get; private set; }

        internal string Password { get; private set; }

        /// <summary>
        /// A bound connection of its own to the server.
        /// </summary>
        internal LdapSession Open()
        {
            return LdapSession.Open(Name, UserName, Password);
        }
    }
}
