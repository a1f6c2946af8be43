// Stand-in for System.DirectoryServices.DirectoryEntry (ADSI's LDAP provider on Windows; Mono's
// version lacks Guid, Invoke, typed values and recursive delete): an object in the directory, read and
// written over LDAP through Novell.Directory.Ldap with a simple bind on first use.
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// A directory object named by an ADSI path ("LDAP://server/DN", "LDAP://server",
    /// "LDAP://server/RootDSE", "LDAP://server/&lt;GUID=...&gt;"). A path without server goes to
    /// appSettings "DirectoryServer" or 127.0.0.1; without credentials the bind is anonymous.
    /// "WinNT://" paths name a computer's local accounts (WinNTObject).
    /// </summary>
    public class DirectoryEntry : IDisposable
    {
        private string path;
        private string username;
        private string password;
        private LdapSession session;
        private string dn;
        private bool isNew;
        private string newClass;
        private PropertyCollection properties;
        private WinNTObject winNT;

        /// <summary>
        /// An entry bound anonymously.
        /// </summary>
        public DirectoryEntry(string path) : this(path, null, null)
        {
        }

        /// <summary>
        /// An entry bound with the given user (UPN, DN, DOMAIN\user or a bare name) and password.
        /// </summary>
        public DirectoryEntry(string path, string username, string password) : this(path, username, password, AuthenticationTypes.Secure)
        {
        }

        /// <summary>
        /// As above; the authentication flags are kept but the bind is always a simple bind.
        /// </summary>
        public DirectoryEntry(string path, string username, string password, AuthenticationTypes authenticationType)
        {
            this.path = path;
            this.username = username;
            this.password = password;
            AuthenticationType = authenticationType;
        }

        /// <summary>
        /// The ADSI path; setting it unbinds the entry.
        /// </summary>
        public string Path
        {
            get { return path; }
            set { Close(); path = value; properties = null; winNT = null; }
        }

        /// <summary>
        /// The password for the next bind.
        /// </summary>
        public string Password
        {
            set { Close(); password = value; }
        }

        /// <summary>
        /// The authentication flags (kept only; binds are simple binds).
        /// </summary>
        public AuthenticationTypes AuthenticationType { get; set; }

        /// <summary>
        /// The relative name, e.g. "CN=John".
        /// </summary>
        public string Name
        {
            get { string rest; return Rdn(Dn, out rest); }
        }

        /// <summary>
        /// The objectGUID.
        /// </summary>
        public Guid Guid
        {
            get { byte[] g = Properties["objectGUID"].Value as byte[]; return g == null ? Guid.Empty : new Guid(g); }
        }

        /// <summary>
        /// The most specific object class, e.g. "user".
        /// </summary>
        public string SchemaClassName
        {
            get
            {
                PropertyValueCollection classes = Properties["objectClass"];
                return isNew ? newClass : classes.Count == 0 ? "" : (string)classes[classes.Count - 1];
            }
        }

        /// <summary>
        /// The attribute cache, loaded from the directory on first use.
        /// </summary>
        public PropertyCollection Properties
        {
            get { return properties ?? (properties = new PropertyCollection(this)); }
        }

        /// <summary>
        /// The child objects.
        /// </summary>
        public DirectoryEntries Children
        {
            get { return new DirectoryEntries(this); }
        }

        /// <summary>
        /// ADSI's COM object: an ActiveDs.IADsUser for a user object, with the ADSI extensions present
        /// (AdsExtensions); other COM objects do not exist here (attributes are read through Properties).
        /// </summary>
        public object NativeObject
        {
            get
            {
                if (WinNT != null)
                {
                    return WinNT.Native();
                }
                if (!Properties["objectClass"].Contains("user"))
                {
                    throw new NotSupportedException("ADSI COM objects do not exist on this platform; use Properties.");
                }
                return AdsExtensions.Aggregate(this, new AdsUser(this));
            }
        }

        /// <summary>
        /// Writes the cache: an add for a new entry, else a modify of the changed attributes only.
        /// </summary>
        public void CommitChanges()
        {
            if (properties == null)
            {
                return;
            }
            if (WinNT != null)
            {
                WinNT.Commit(isNew, properties);
                isNew = false;
                properties.Invalidate();
                return;
            }
            if (isNew)
            {
                Dictionary<string, List<byte[]>> attrs = new Dictionary<string, List<byte[]>>();
                foreach (PropertyValueCollection p in properties.All)
                {
                    if (p.Count > 0)
                    {
                        attrs[p.PropertyName] = Ldap(p);
                    }
                }
                Session.Add(Dn, attrs);
                isNew = false;
            }
            else
            {
                List<N.LdapModification> mods = new List<N.LdapModification>();
                foreach (PropertyValueCollection p in properties.All)
                {
                    if (p.Replaced)
                    {
                        mods.Add(Mod(N.LdapModification.REPLACE, p.PropertyName, Ldap(p)));
                    }
                    else
                    {
                        if (p.Removed.Count > 0)
                        {
                            mods.Add(Mod(N.LdapModification.DELETE, p.PropertyName, Ldap(p.Removed)));
                        }
                        if (p.Added.Count > 0)
                        {
                            mods.Add(Mod(N.LdapModification.ADD, p.PropertyName, Ldap(p.Added)));
                        }
                    }
                }
                if (mods.Count > 0)
                {
                    Session.Modify(Dn, mods);
                }
            }
            properties.Invalidate();
        }

        /// <summary>
        /// Renames the object; newName is the relative name, e.g. "CN=New".
        /// </summary>
        public void Rename(string newName)
        {
            if (WinNT != null)
            {
                path = WinNT.Rename(newName);
                properties = null;
                return;
            }
            string parent;
            Rdn(Dn, out parent);
            Session.Rename(Dn, newName, null);
            Moved(newName + "," + parent);
        }

        /// <summary>
        /// Moves the object under newParent.
        /// </summary>
        public void MoveTo(DirectoryEntry newParent)
        {
            MoveTo(newParent, null);
        }

        /// <summary>
        /// Moves the object under newParent with a new relative name (null keeps it).
        /// </summary>
        public void MoveTo(DirectoryEntry newParent, string newName)
        {
            string rest;
            newName = newName ?? Rdn(Dn, out rest);
            Session.Rename(Dn, newName, newParent.Dn);
            Moved(newName + "," + newParent.Dn);
        }

        /// <summary>
        /// Deletes the object and everything below it (tree-delete control).
        /// </summary>
        public void DeleteTree()
        {
            Session.Delete(Dn, true);
        }

        /// <summary>
        /// Reloads all attributes, dropping uncommitted changes.
        /// </summary>
        public void RefreshCache()
        {
            Properties.Load(null);
        }

        /// <summary>
        /// Loads the given attributes, constructed ones too (tokenGroups, canonicalName, msDS-...).
        /// </summary>
        public void RefreshCache(string[] propertyNames)
        {
            Properties.Load(propertyNames);
        }

        /// <summary>
        /// Calls an ADSI method: SetPassword(pwd) and ChangePassword(old, new) through unicodePwd,
        /// Put(name, value) into the cache, Add(memberPath) to a group. Failures come wrapped in a
        /// TargetInvocationException as from COM.
        /// </summary>
        public object Invoke(string methodName, params object[] args)
        {
            try
            {
                if (WinNT != null && !methodName.Equals("Put", StringComparison.OrdinalIgnoreCase))
                {
                    return WinNT.Invoke(isNew, methodName, args);
                }
                List<N.LdapModification> mods = new List<N.LdapModification>();
                switch (methodName.ToLowerInvariant())
                {
                    case "setpassword":
                        mods.Add(Mod(N.LdapModification.REPLACE, "unicodePwd", new List<byte[]> { QuotedPassword(args[0]) }));
                        break;
                    case "changepassword":
                        mods.Add(Mod(N.LdapModification.DELETE, "unicodePwd", new List<byte[]> { QuotedPassword(args[0]) }));
                        mods.Add(Mod(N.LdapModification.ADD, "unicodePwd", new List<byte[]> { QuotedPassword(args[1]) }));
                        break;
                    case "put":
                        Properties[(string)args[0]].Value = args[1];
                        return null;
                    case "add":
                        using (DirectoryEntry member = new DirectoryEntry((string)args[0], username, password))
                        {
                            mods.Add(Mod(N.LdapModification.ADD, "member", new List<byte[]> { Encoding.UTF8.GetBytes(member.Dn) }));
                        }
                        break;
                    default:
                        throw new COMException("Unknown name.", unchecked((int)0x80020006));
                }
                Session.Modify(Dn, mods);
                return null;
            }
            catch (Exception e)
            {
                throw new TargetInvocationException(e);
            }
        }

        /// <summary>
        /// Unbinds; the entry binds again on next use.
        /// </summary>
        public void Close()
        {
            if (session != null)
            {
                session.Release();
                session = null;
            }
        }

        /// <summary>
        /// Same as Close.
        /// </summary>
        public void Dispose()
        {
            Close();
        }

        /// <summary>
        /// The bound LDAP session (binds on first use; other providers fail as an unreachable
        /// computer does).
        /// </summary>
        internal LdapSession Session
        {
            get { Bind(); return session; }
        }

        /// <summary>
        /// The DN, with RootDSE as "" and GUID paths resolved.
        /// </summary>
        internal string Dn
        {
            get { Bind(); return dn; }
        }

        internal string UserName
        {
            get { return username; }
        }

        internal string PasswordText
        {
            get { return password; }
        }

        internal bool IsNew
        {
            get { return isNew; }
        }

        /// <summary>
        /// The local account or computer of a WinNT path; null for an LDAP path.
        /// </summary>
        internal WinNTObject WinNT
        {
            get { return winNT ?? (winNT = WinNTObject.Parse(path)); }
        }

        /// <summary>
        /// A new entry below this one, committed by CommitChanges.
        /// </summary>
        internal DirectoryEntry NewChild(string name, string schemaClassName)
        {
            DirectoryEntry e = new DirectoryEntry(WinNT != null ? WinNT.ChildPath(name) : AdsPath.Parse(path).For(name + "," + Dn), username, password, AuthenticationType);
            e.isNew = true;
            e.newClass = schemaClassName;
            e.Properties["objectClass"].Value = schemaClassName;
            return e;
        }

        /// <summary>
        /// An existing entry below this one, its attributes taken from a search result when given.
        /// </summary>
        internal DirectoryEntry Child(string childDn, N.LdapEntry loaded)
        {
            DirectoryEntry e = new DirectoryEntry(AdsPath.Parse(path).For(childDn), username, password, AuthenticationType);
            if (loaded != null)
            {
                e.Properties.Fill(loaded, Session, null);
            }
            return e;
        }

        /// <summary>
        /// The first relative name of a DN, and the rest (the parent's DN).
        /// </summary>
        internal static string Rdn(string dn, out string rest)
        {
            for (int i = 0; i < dn.Length; i++)
            {
                if (dn[i] == '\\')
                {
                    i++;
                }
                else if (dn[i] == ',')
                {
                    rest = dn.Substring(i + 1);
                    return dn.Substring(0, i);
                }
            }
            rest = "";
            return dn;
        }

        private void Bind()
        {
            if (session != null)
            {
                return;
            }
            AdsPath p = AdsPath.Parse(path);
            if (!p.Provider.Equals("LDAP", StringComparison.OrdinalIgnoreCase))
            {
                throw new COMException("The network path was not found.", unchecked((int)0x80070035));
            }
            LdapSession s = LdapSession.Acquire(p.Host, username, password);
            try
            {
                string d = p.Dn;
                if (d.Equals("RootDSE", StringComparison.OrdinalIgnoreCase))
                {
                    d = "";
                }
                else if (d.Length == 0)
                {
                    d = s.RootDse("defaultNamingContext");
                }
                else if (d.StartsWith("<", StringComparison.Ordinal))
                {
                    List<N.LdapEntry> found = s.Search(d, 0, "(objectClass=*)", new[] { "1.1" }, 0, null, out _);
                    d = found[0].DN;
                }
                dn = d;
                session = s;
            }
            catch
            {
                s.Release();
                throw;
            }
        }

        private void Moved(string newDn)
        {
            dn = newDn;
            path = AdsPath.Parse(path).For(newDn);
            Properties.Invalidate();
        }

        private static N.LdapModification Mod(int op, string name, List<byte[]> values)
        {
            return new N.LdapModification(op, LdapSession.Attribute(name, values));
        }

        private static List<byte[]> Ldap(System.Collections.IEnumerable values)
        {
            List<byte[]> list = new List<byte[]>();
            foreach (object v in values)
            {
                list.Add(AttributeSyntax.ToLdap(v));
            }
            return list;
        }

        private static byte[] QuotedPassword(object pwd)
        {
            return Encoding.Unicode.GetBytes("\"" + pwd + "\"");
        }
    }
}
