// Stand-in for System.Management.Automation.Remoting.PSRemotingTransportException (Windows PowerShell
// remoting, which has no counterpart on this platform).
namespace System.Management.Automation.Remoting
{
    /// <summary>
    /// A remote session that could not be opened: an unknown endpoint or rejected credentials.
    /// </summary>
    [Serializable]
    public class PSRemotingTransportException : RuntimeException
    {
        public PSRemotingTransportException(string message) : base(message)
        {
        }
    }
}
