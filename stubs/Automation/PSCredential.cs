// Stand-in for System.Management.Automation.PSCredential (Windows PowerShell, which has no
// counterpart on this platform).
using System.Net;
using System.Security;

namespace System.Management.Automation
{
    /// <summary>
    /// A user name and password for a command or a remote session.
    /// </summary>
    public class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; private set; }

        public SecureString Password { get; private set; }

        public NetworkCredential GetNetworkCredential()
        {
            return new NetworkCredential(UserName, Password);
        }
    }
}
