// Stand-in for System.DirectoryServices.Protocols.LdapConnection (wldap32 on Windows; Mono's throws
// NotImplementedException): sends SearchRequests over Novell.Directory.Ldap with a simple bind.
using System.Collections.Generic;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// A connection to one LDAP server ("host" or "host:port"), bound on the first request as
    /// Credential.Domain\UserName, or UserName alone when there is no domain.
    /// </summary>
    public class LdapConnection : IDisposable
    {
        private readonly string server;
        private NetworkCredential credential;
        private LdapSession session;

        /// <summary>
        /// A connection to the server, not yet opened.
        /// </summary>
        public LdapConnection(string server)
        {
            this.server = server;
            AutoBind = true;
        }

        /// <summary>
        /// The credentials of the bind.
        /// </summary>
        public NetworkCredential Credential
        {
            set { credential = value; }
        }

        /// <summary>
        /// Bind before the first request (always done here).
        /// </summary>
        public bool AutoBind { get; set; }

        /// <summary>
        /// Sends the search on a pool thread and calls callback there when it is done.
        /// </summary>
        public IAsyncResult BeginSendRequest(SearchRequest request, TimeSpan requestTimeout, PartialResultProcessing partialMode, AsyncCallback callback, object state)
        {
            Task<SearchResponse> task = new Task<SearchResponse>(s => Send(request), state);
            ThreadPool.QueueUserWorkItem(s =>
            {
                task.RunSynchronously();
                if (callback != null)
                {
                    callback(task);
                }
            });
            return task;
        }

        /// <summary>
        /// Waits for the search and returns its response, or throws its error.
        /// </summary>
        public SearchResponse EndSendRequest(IAsyncResult asyncResult)
        {
            return ((Task<SearchResponse>)asyncResult).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Sends a modify; an error from the server is thrown.
        /// </summary>
        public void SendRequest(ModifyRequest request)
        {
            List<N.LdapModification> mods = new List<N.LdapModification>();
            foreach (DirectoryAttributeModification m in request.Modifications)
            {
                List<byte[]> values = new List<byte[]>();
                foreach (object v in m)
                {
                    values.Add(AttributeSyntax.ToLdap(v));
                }
                mods.Add(new N.LdapModification((int)m.Operation, LdapSession.Attribute(m.Name, values)));
            }
            Session().Modify(request.DistinguishedName, mods, request.Controls.ConvertAll(c => c.ToLdap(false)));
        }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            lock (this)
            {
                if (session != null)
                {
                    session.Close();
                    session = null;
                }
            }
        }

        private LdapSession Session()
        {
            lock (this)
            {
                if (session == null)
                {
                    string user = credential == null ? null : string.IsNullOrEmpty(credential.Domain) ? credential.UserName : credential.Domain + "\\" + credential.UserName;
                    session = LdapSession.Open(server, user, credential == null ? null : credential.Password);
                }
                return session;
            }
        }

        private SearchResponse Send(SearchRequest request)
        {
            LdapSession s = Session();
            N.LdapControl[] responseControls;
            List<N.LdapEntry> found;
            try
            {
                found = Search(s, request, false, out responseControls);
            }
            catch (COMException e) when (e.ErrorCode == unchecked((int)0x8007202C))
            {
                found = Search(s, request, true, out responseControls);
            }
            List<SearchResultEntry> entries = new List<SearchResultEntry>();
            foreach (N.LdapEntry e in found)
            {
                SearchResultAttributeCollection attrs = new SearchResultAttributeCollection();
                foreach (N.LdapAttribute a in e.getAttributeSet())
                {
                    bool binary = AttributeSyntax.IsBinary(AttributeSyntax.Of(s, a.Name));
                    List<object> values = new List<object>();
                    foreach (byte[] v in LdapSession.Values(a))
                    {
                        values.Add(binary ? (object)v : Encoding.UTF8.GetString(v));
                    }
                    attrs.Add(new DirectoryAttribute(a.Name, values));
                }
                entries.Add(new SearchResultEntry(e.DN, attrs));
            }
            List<DirectoryControl> controls = new List<DirectoryControl>();
            foreach (N.LdapControl c in responseControls)
            {
                byte[] value = LdapSession.Bytes(c.getValue());
                controls.Add(c.ID == "1.2.840.113556.1.4.841" ? new DirSyncResponseControl(value) : new DirectoryControl(c.ID, value, c.Critical));
            }
            return new SearchResponse(new SearchResultEntryCollection(entries), controls.ToArray());
        }

        private static List<N.LdapEntry> Search(LdapSession s, SearchRequest request, bool plain, out N.LdapControl[] responseControls)
        {
            List<N.LdapControl> controls = new List<N.LdapControl>();
            foreach (DirectoryControl c in request.Controls)
            {
                controls.Add(c.ToLdap(plain));
            }
            return s.Search(request.DistinguishedName, (int)request.Scope, request.Filter, request.Attributes, 0, controls, out responseControls, request.SizeLimit);
        }
    }
}
