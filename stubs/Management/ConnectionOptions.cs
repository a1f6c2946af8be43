// Stand-in for System.Management.ConnectionOptions (Mono's setters throw NotImplementedException). The
// credentials are kept as given and never checked: the stand-in WMI computers accept every caller.
namespace System.Management
{
    /// <summary>
    /// Authentication level of a WMI connection.
    /// </summary>
    public enum AuthenticationLevel
    {
        Default = 0,
        PacketPrivacy = 6
    }

    /// <summary>
    /// Impersonation level of a WMI connection.
    /// </summary>
    public enum ImpersonationLevel
    {
        Default = 0,
        Impersonate = 3
    }

    /// <summary>
    /// Credentials and security settings of a WMI connection.
    /// </summary>
    public class ConnectionOptions
    {
        /// <summary>
        /// User name, for example DOMAIN\user.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Password of the user.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Authority, for example ntlmdomain:DOMAIN.
        /// </summary>
        public string Authority { get; set; }

        /// <summary>
        /// COM authentication level.
        /// </summary>
        public AuthenticationLevel Authentication { get; set; }

        /// <summary>
        /// COM impersonation level.
        /// </summary>
        public ImpersonationLevel Impersonation { get; set; }
    }
}
