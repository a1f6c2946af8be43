// Stand-in for System.DirectoryServices.PropertyCollection (ADSI's property cache; Mono's holds every
// value as a string): the attributes of a DirectoryEntry, typed by their schema syntax.
using System.Collections;
using System.Collections.Generic;
using N = Novell.Directory.Ldap;

namespace System.DirectoryServices
{
    /// <summary>
    /// The attribute cache of a DirectoryEntry; names ignore case. The first read loads every
    /// attribute of the object (LargeInteger values come as ActiveDs.LargeInteger objects).
    /// </summary>
    public class PropertyCollection
    {
        private readonly DirectoryEntry entry;
        private readonly Dictionary<string, PropertyValueCollection> values = new Dictionary<string, PropertyValueCollection>(StringComparer.OrdinalIgnoreCase);
        private bool loaded;

        internal PropertyCollection(DirectoryEntry entry)
        {
            this.entry = entry;
        }

        /// <summary>
        /// The values of an attribute; an empty collection when the object has none.
        /// </summary>
        public PropertyValueCollection this[string propertyName]
        {
            get
            {
                EnsureLoaded();
                PropertyValueCollection p;
                if (!values.TryGetValue(propertyName, out p))
                {
                    p = new PropertyValueCollection(propertyName, new List<object>());
                    values[propertyName] = p;
                }
                return p;
            }
        }

        /// <summary>
        /// Whether the object has a value for the attribute.
        /// </summary>
        public bool Contains(string propertyName)
        {
            EnsureLoaded();
            PropertyValueCollection p;
            return values.TryGetValue(propertyName, out p) && p.Count > 0;
        }

        /// <summary>
        /// The names of the attributes that have values.
        /// </summary>
        public ICollection PropertyNames
        {
            get
            {
                EnsureLoaded();
                List<string> names = new List<string>();
                foreach (PropertyValueCollection p in values.Values)
                {
                    if (p.Count > 0)
                    {
                        names.Add(p.PropertyName);
                    }
                }
                return names;
            }
        }

        internal IEnumerable<PropertyValueCollection> All
        {
            get { return values.Values; }
        }

        /// <summary>
        /// Reads the given attributes (null: all) from the directory with SD flags 7, as ADSI does.
        /// </summary>
        internal void Load(string[] names)
        {
            if (entry.WinNT != null)
            {
                values.Clear();
                foreach (KeyValuePair<string, object> p in entry.WinNT.Load())
                {
                    values[p.Key] = new PropertyValueCollection(p.Key, p.Value == null ? new List<object>() : new List<object> { p.Value });
                }
                loaded = true;
                return;
            }
            List<N.LdapControl> controls = new List<N.LdapControl>();
            if (entry.Dn.Length > 0)
            {
                controls.Add(LdapSession.Control(LdapSession.SdFlagsOid, true, Ber.Sequence(7)));
            }
            List<N.LdapEntry> found = entry.Session.Search(entry.Dn, 0, "(objectClass=*)", names, 0, controls, out _);
            Fill(found[0], entry.Session, names);
        }

        /// <summary>
        /// Takes the attributes of a search result: all of them, or only the named ones.
        /// </summary>
        internal void Fill(N.LdapEntry found, LdapSession session, string[] names)
        {
            if (names == null)
            {
                values.Clear();
            }
            else
            {
                foreach (string name in names)
                {
                    values.Remove(name);
                }
            }
            foreach (N.LdapAttribute a in found.getAttributeSet())
            {
                values[a.Name] = new PropertyValueCollection(a.Name, AttributeSyntax.Convert(session, a, false));
            }
            loaded = true;
        }

        /// <summary>
        /// Forgets the cache; the next read loads again.
        /// </summary>
        internal void Invalidate()
        {
            values.Clear();
            loaded = false;
        }

        private void EnsureLoaded()
        {
            if (!loaded && !entry.IsNew)
            {
                Load(null);
            }
            loaded = true;
        }
    }
}
