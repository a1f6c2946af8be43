// Stand-in for System.Management.ManagementPath: a WMI path "\\server\namespace:Class.Key='value',..." (every
// part optional), e.g. "StdRegProv" or "Win32_SID.SID='S-1-5-32-544'".
using System.Collections.Generic;
using System.Text;

namespace System.Management
{
    /// <summary>
    /// Path of a WMI namespace, class or instance.
    /// </summary>
    public class ManagementPath
    {
        /// <summary>
        /// Creates an empty path.
        /// </summary>
        public ManagementPath()
        {
            Keys = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates a path from its text.
        /// </summary>
        public ManagementPath(string path) : this()
        {
            path = path ?? string.Empty;
            int quote = path.IndexOfAny(new[] { '\'', '"' });
            int colon = (quote < 0 ? path : path.Substring(0, quote)).LastIndexOf(':');
            if (colon >= 0 || path.StartsWith(@"\\") || path.StartsWith("//"))
            {
                string server, ns;
                ManagementScope.Split(colon >= 0 ? path.Substring(0, colon) : path, out server, out ns);
                Server = server;
                NamespacePath = ns;
                if (colon < 0)
                {
                    return;
                }
                path = path.Substring(colon + 1);
            }
            int dot = path.IndexOf('.');
            ClassName = dot < 0 ? path : path.Substring(0, dot);
            int i = dot + 1;
            while (dot >= 0 && i < path.Length)
            {
                int equals = path.IndexOf('=', i);
                string key = path.Substring(i, equals - i).Trim();
                StringBuilder value = new StringBuilder();
                i = equals + 1;
                char q = path[i] == '\'' || path[i] == '"' ? path[i++] : ',';
                for (; i < path.Length && path[i] != q; i++)
                {
                    value.Append(path[i] == '\\' && q != ',' ? path[++i] : path[i]);
                }
                Keys[key] = value.ToString();
                i = path.IndexOf(',', i) < 0 ? path.Length : path.IndexOf(',', i) + 1;
            }
        }

        /// <summary>
        /// Computer name; "." or empty for the local computer.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Namespace, for example root\CIMV2.
        /// </summary>
        public string NamespacePath { get; set; }

        /// <summary>
        /// Class name.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Key values of an instance path.
        /// </summary>
        internal Dictionary<string, string> Keys { get; private set; }
    }
}
