// Part of the System.DirectoryServices stand-in (Mono's does not parse RootDSE or <GUID=...> paths):
// splits and builds ADSI paths "LDAP://server/DN".
using System.Configuration;

namespace System.DirectoryServices
{
    /// <summary>
    /// An ADSI path taken apart.
    /// </summary>
    internal class AdsPath
    {
        /// <summary>
        /// "LDAP", "WinNT", ...
        /// </summary>
        internal string Provider;

        /// <summary>
        /// The server as written in the path, or null.
        /// </summary>
        internal string Server;

        /// <summary>
        /// The DN ("" for the server's default naming context, "RootDSE", or "&lt;GUID=...&gt;").
        /// </summary>
        internal string Dn;

        /// <summary>
        /// The server to connect to: the path's, else appSettings "DirectoryServer", else 127.0.0.1.
        /// </summary>
        internal string Host
        {
            get { return Server ?? ConfigurationManager.AppSettings["DirectoryServer"] ?? "127.0.0.1"; }
        }

        /// <summary>
        /// Splits "LDAP://server/DN", "LDAP://server", "LDAP://DN"; "\/" in the DN stands for "/".
        /// </summary>
        internal static AdsPath Parse(string path)
        {
            AdsPath p = new AdsPath();
            int sep = path.IndexOf("://", StringComparison.Ordinal);
            p.Provider = sep < 0 ? path.TrimEnd(':') : path.Substring(0, sep);
            string rest = sep < 0 ? "" : path.Substring(sep + 3);
            int slash = rest.IndexOf('/');
            if (slash >= 0)
            {
                p.Server = rest.Substring(0, slash);
                p.Dn = rest.Substring(slash + 1);
            }
            else if (rest.IndexOf('=') >= 0 || rest.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
            {
                p.Dn = rest;
            }
            else
            {
                p.Server = rest.Length > 0 ? rest : null;
                p.Dn = "";
            }
            p.Dn = p.Dn.Replace("\\/", "/");
            return p;
        }

        /// <summary>
        /// The path of a DN on the same server as this path.
        /// </summary>
        internal string For(string dn)
        {
            return Provider + "://" + (Server == null ? "" : Server + "/") + dn.Replace("/", "\\/");
        }
    }
}
