// Part of the System.DirectoryServices stand-in (Mono's is incomplete; ADSI and wldap32 do not exist
// here): one simple-bound LDAP connection to a domain controller through Mono's Novell.Directory.Ldap,
// with the AD controls the callers need and LDAP errors turned into ADSI's COMExceptions.
using System.Collections.Generic;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// A bound LDAP connection, shared (reference-counted) by the entries that use the same server and
    /// credentials, as ADSI caches its connections.
    /// </summary>
    internal class LdapSession
    {
        internal const string PagedOid = "1.2.840.113556.1.4.319";
        internal const string ShowDeletedOid = "1.2.840.113556.1.4.417";
        internal const string TreeDeleteOid = "1.2.840.113556.1.4.805";
        internal const string SdFlagsOid = "1.2.840.113556.1.4.801";
        internal const string PermissiveModifyOid = "1.2.840.113556.1.4.1413";

        private static readonly Dictionary<string, LdapSession> pool = new Dictionary<string, LdapSession>();
        private readonly N.LdapConnection conn = new N.LdapConnection();
        private string key;
        private int refs;
        private Dictionary<string, string> rootDse;

        /// <summary>
        /// "host" or "host:port" as given.
        /// </summary>
        internal string Server { get; private set; }

        /// <summary>
        /// Trustee names by SID string, as looked up on this connection.
        /// </summary>
        internal Dictionary<string, string> Names { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The shared session for server and credentials, opened and bound when there is none.
        /// </summary>
        internal static LdapSession Acquire(string server, string user, string password)
        {
            string k = server.ToLowerInvariant() + "\n" + user + "\n" + password;
            lock (pool)
            {
                LdapSession s;
                if (!pool.TryGetValue(k, out s) || !s.conn.Connected)
                {
                    s = Open(server, user, password);
                    s.key = k;
                    pool[k] = s;
                }
                s.refs++;
                return s;
            }
        }

        /// <summary>
        /// Opens and binds a connection of its own. A user name without domain part (no \, @ or =)
        /// gets the server's DNS domain, as a Negotiate bind would use the default domain.
        /// </summary>
        internal static LdapSession Open(string server, string user, string password)
        {
            LdapSession s = new LdapSession();
            s.Server = server;
            int colon = server.LastIndexOf(':');
            try
            {
                s.conn.Connect(colon > 0 ? server.Substring(0, colon) : server, colon > 0 ? int.Parse(server.Substring(colon + 1)) : 389);
                if (!string.IsNullOrEmpty(user))
                {
                    if (user.IndexOfAny(new[] { '\\', '@', '=' }) < 0)
                    {
                        user = user + "@" + DnsName(s.RootDse("defaultNamingContext"));
                    }
                    s.conn.Bind(3, user, password ?? "");
                }
            }
            catch (N.LdapException e)
            {
                s.conn.Disconnect();
                throw Error(e);
            }
            return s;
        }

        /// <summary>
        /// Gives the session back; the connection closes when no entry uses it any more.
        /// </summary>
        internal void Release()
        {
            lock (pool)
            {
                if (--refs <= 0)
                {
                    if (key != null && pool.ContainsKey(key) && pool[key] == this)
                    {
                        pool.Remove(key);
                    }
                    Close();
                }
            }
        }

        /// <summary>
        /// Closes the connection. Novell's reader thread ends the process with an unhandled
        /// ObjectDisposedException when the stream is closed under its read, so its read is ended
        /// first (the receiving side shut down: it stops on end of stream) and waited for; a
        /// NullReferenceException of the disconnect itself is ignored, the connection is gone.
        /// </summary>
        internal void Close()
        {
            try
            {
                object connection = typeof(N.LdapConnection).GetField("conn", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(conn);
                if (connection != null)
                {
                    TcpClient socket = connection.GetType().GetField("socket", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection) as TcpClient;
                    Thread reader = connection.GetType().GetField("reader", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(connection) as Thread;
                    if (socket != null && socket.Client != null && socket.Connected)
                    {
                        socket.Client.Shutdown(SocketShutdown.Receive);
                    }
                    if (reader != null)
                    {
                        reader.Join(2000);
                    }
                }
                conn.Disconnect();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A single-valued attribute of the server's RootDSE (read once).
        /// </summary>
        internal string RootDse(string name)
        {
            if (rootDse == null)
            {
                Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (N.LdapEntry e in Search("", 0, "(objectClass=*)", null, 0, null, out _))
                {
                    foreach (N.LdapAttribute a in e.getAttributeSet())
                    {
                        d[a.Name] = a.StringValue;
                    }
                }
                rootDse = d;
            }
            string v;
            return rootDse.TryGetValue(name, out v) ? v : null;
        }

        /// <summary>
        /// Searches, following the paged-results cookie when pageSize is above 0; search references
        /// are skipped.
        /// </summary>
        internal List<N.LdapEntry> Search(string baseDn, int scope, string filter, string[] attrs, int pageSize, IList<N.LdapControl> controls, out N.LdapControl[] responseControls, int sizeLimit = 0)
        {
            List<N.LdapEntry> entries = new List<N.LdapEntry>();
            byte[] cookie = new byte[0];
            do
            {
                List<N.LdapControl> all = new List<N.LdapControl>();
                if (controls != null)
                {
                    all.AddRange(controls);
                }
                if (pageSize > 0)
                {
                    all.Add(Control(PagedOid, true, Ber.Sequence(pageSize, cookie)));
                }
                N.LdapSearchConstraints cons = new N.LdapSearchConstraints();
                cons.MaxResults = sizeLimit;
                cons.ReferralFollowing = false;
                if (all.Count > 0)
                {
                    cons.setControls(all.ToArray());
                }
                try
                {
                    N.LdapSearchResults res = conn.Search(baseDn, scope, filter, attrs, false, cons);
                    while (res.hasMore())
                    {
                        try
                        {
                            entries.Add(res.next());
                        }
                        catch (N.LdapReferralException)
                        {
                        }
                        catch (N.LdapException e) when (e.ResultCode == 4 && sizeLimit > 0)
                        {
                            break;
                        }
                    }
                    responseControls = res.ResponseControls ?? new N.LdapControl[0];
                }
                catch (N.LdapException e)
                {
                    throw Error(e);
                }
                cookie = null;
                foreach (N.LdapControl c in responseControls)
                {
                    if (pageSize > 0 && c.ID == PagedOid)
                    {
                        cookie = (byte[])Ber.Read(Bytes(c.getValue()))[1];
                    }
                }
            }
            while (cookie != null && cookie.Length > 0);
            return entries;
        }

        /// <summary>
        /// Adds an entry with the given attribute values.
        /// </summary>
        internal void Add(string dn, IDictionary<string, List<byte[]>> attrs)
        {
            N.LdapAttributeSet set = new N.LdapAttributeSet();
            foreach (KeyValuePair<string, List<byte[]>> a in attrs)
            {
                set.Add(Attribute(a.Key, a.Value));
            }
            Run(() => conn.Add(new N.LdapEntry(dn, set)));
        }

        /// <summary>
        /// Modifies an entry (permissive modify and SD flags 7, as ADSI sends them, and the given controls).
        /// </summary>
        internal void Modify(string dn, List<N.LdapModification> mods, List<N.LdapControl> controls = null)
        {
            N.LdapConstraints cons = new N.LdapConstraints();
            List<N.LdapControl> all = new List<N.LdapControl> { Control(PermissiveModifyOid, false, null), Control(SdFlagsOid, true, Ber.Sequence(7)) };
            all.AddRange(controls ?? new List<N.LdapControl>());
            cons.setControls(all.ToArray());
            Run(() => conn.Modify(dn, mods.ToArray(), cons));
        }

        /// <summary>
        /// Deletes an entry, with its subtree when tree is true.
        /// </summary>
        internal void Delete(string dn, bool tree)
        {
            N.LdapConstraints cons = new N.LdapConstraints();
            if (tree)
            {
                cons.setControls(Control(TreeDeleteOid, true, null));
            }
            Run(() => conn.Delete(dn, cons));
        }

        /// <summary>
        /// Renames and/or moves an entry.
        /// </summary>
        internal void Rename(string dn, string newRdn, string newParent)
        {
            Run(() =>
            {
                if (newParent == null)
                {
                    conn.Rename(dn, newRdn, true);
                }
                else
                {
                    conn.Rename(dn, newRdn, newParent, true);
                }
            });
        }

        /// <summary>
        /// An LDAP attribute holding the given values.
        /// </summary>
        internal static N.LdapAttribute Attribute(string name, IEnumerable<byte[]> values)
        {
            N.LdapAttribute a = new N.LdapAttribute(name);
            foreach (byte[] v in values)
            {
                a.addValue(Sbytes(v));
            }
            return a;
        }

        /// <summary>
        /// A request control.
        /// </summary>
        internal static N.LdapControl Control(string oid, bool critical, byte[] value)
        {
            return new N.LdapControl(oid, critical, value == null ? null : Sbytes(value));
        }

        /// <summary>
        /// The values of an attribute as raw bytes.
        /// </summary>
        internal static List<byte[]> Values(N.LdapAttribute a)
        {
            List<byte[]> list = new List<byte[]>();
            foreach (sbyte[] v in a.ByteValueArray)
            {
                list.Add(Bytes(v));
            }
            return list;
        }

        internal static byte[] Bytes(sbyte[] v)
        {
            byte[] b = new byte[v == null ? 0 : v.Length];
            if (v != null)
            {
                Buffer.BlockCopy(v, 0, b, 0, v.Length);
            }
            return b;
        }

        internal static sbyte[] Sbytes(byte[] v)
        {
            sbyte[] b = new sbyte[v.Length];
            Buffer.BlockCopy(v, 0, b, 0, v.Length);
            return b;
        }

        /// <summary>
        /// "DC=test,DC=local" as "test.local".
        /// </summary>
        internal static string DnsName(string dn)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string part in dn.Split(','))
            {
                if (part.Trim().StartsWith("DC=", StringComparison.OrdinalIgnoreCase))
                {
                    sb.Append(sb.Length > 0 ? "." : "").Append(part.Trim().Substring(3));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The COMException ADSI raises for an LDAP result (HRESULT_FROM_WIN32 of the mapped error).
        /// </summary>
        internal static COMException Error(N.LdapException e)
        {
            int win32;
            string text;
            switch (e.ResultCode)
            {
                case 49: win32 = 1326; text = "The user name or password is incorrect."; break;
                case 32: win32 = 8240; text = "There is no such object on the server."; break;
                case 68: win32 = 5010; text = "The object already exists."; break;
                case 50: win32 = 5; text = "Access is denied."; break;
                case 19: win32 = 8239; text = "A constraint violation occurred."; break;
                case 53: win32 = 8245; text = "The server is unwilling to process the request."; break;
                case 34: win32 = 8242; text = "An invalid dn syntax has been specified."; break;
                case 16: win32 = 8202; text = "The specified directory service attribute or value does not exist."; break;
                case 20: win32 = 8205; text = "The specified directory service attribute or value already exists."; break;
                case 21: win32 = 8203; text = "The attribute syntax specified to the directory service is invalid."; break;
                case 65: win32 = 8212; text = "The requested operation did not satisfy one or more constraints associated with the class of the object."; break;
                case 66: win32 = 8213; text = "The directory service can perform the requested operation only on a leaf object."; break;
                case 12: win32 = 8236; text = "A critical extension is unavailable."; break;
                case 81:
                case 91: win32 = 8250; text = "The server is not operational."; break;
                default: win32 = 8224; text = "An operations error occurred."; break;
            }
            string detail = string.IsNullOrEmpty(e.LdapErrorMessage) ? "" : "\r\n" + e.LdapErrorMessage;
            return new COMException(text + detail, unchecked((int)0x80070000) | win32);
        }

        private static void Run(Action op)
        {
            try
            {
                op();
            }
            catch (N.LdapException e)
            {
                throw Error(e);
            }
        }
    }
}
