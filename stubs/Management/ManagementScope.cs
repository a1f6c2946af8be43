// Stand-in for System.Management.ManagementScope (Mono's Connect throws NotImplementedException): a WMI
// namespace on a computer of the data file (see WmiStore). Connecting to a computer the file does not hold
// fails as an unreachable Windows host does (COMException 0x800706BA), a namespace other than root\CIMV2
// and root\default with "Invalid namespace ". Credentials are accepted as given, never checked.
using System.Runtime.InteropServices;
using System.Xml;

namespace System.Management
{
    /// <summary>
    /// A WMI namespace on a computer.
    /// </summary>
    public class ManagementScope
    {
        /// <summary>
        /// Creates the scope of a path such as \\server\root\CIMV2, //server/root/default or \root\CIMV2.
        /// </summary>
        public ManagementScope(string path) : this(path, null)
        {
        }

        /// <summary>
        /// Creates the scope of a path with connection options.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
            string server, ns;
            Split(path, out server, out ns);
            Server = server;
            NamespacePath = ns;
            Options = options;
        }

        /// <summary>
        /// Creates the scope of a path's server and namespace.
        /// </summary>
        public ManagementScope(ManagementPath path) : this(path, null)
        {
        }

        /// <summary>
        /// Creates the scope of a path's server and namespace with connection options.
        /// </summary>
        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            Server = path.Server;
            NamespacePath = string.IsNullOrEmpty(path.NamespacePath) ? @"root\CIMV2" : path.NamespacePath;
            Options = options;
        }

        internal string Server { get; private set; }

        internal string NamespacePath { get; private set; }

        internal ConnectionOptions Options { get; private set; }

        /// <summary>
        /// Connects to the namespace.
        /// </summary>
        public void Connect()
        {
            lock (WmiStore.Sync)
            {
                Bind();
            }
        }

        /// <summary>
        /// The data file's element of the scope's computer; fails as WMI does for an unknown computer or namespace.
        /// </summary>
        internal XmlElement Bind()
        {
            XmlElement computer = WmiStore.FindComputer(Server);
            if (computer == null)
            {
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            }
            string ns = NamespacePath.Replace('/', '\\').Trim('\\');
            if (!ns.Equals(@"root\CIMV2", StringComparison.OrdinalIgnoreCase) && !ns.Equals(@"root\default", StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid namespace ");
            }
            return computer;
        }

        /// <summary>
        /// The class of that name in the scope's namespace; "Invalid class " otherwise.
        /// </summary>
        internal WmiClass ClassOf(string className)
        {
            WmiClass result = WmiClass.Find(className);
            if (result == null || !result.Namespace.Equals(NamespacePath.Replace('/', '\\').Trim('\\'), StringComparison.OrdinalIgnoreCase))
            {
                throw new ManagementException("Invalid class ");
            }
            return result;
        }

        /// <summary>
        /// Splits a namespace path into computer ("." when none) and namespace (root\CIMV2 when none).
        /// </summary>
        internal static void Split(string path, out string server, out string ns)
        {
            path = (path ?? string.Empty).Replace('/', '\\');
            server = ".";
            if (path.StartsWith(@"\\"))
            {
                path = path.Substring(2);
                int slash = path.IndexOf('\\');
                server = slash < 0 ? path : path.Substring(0, slash);
                path = slash < 0 ? string.Empty : path.Substring(slash + 1);
            }
            ns = path.Trim('\\').Length == 0 ? @"root\CIMV2" : path.Trim('\\');
        }
    }
}
