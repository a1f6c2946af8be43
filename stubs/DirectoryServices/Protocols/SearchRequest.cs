// Stand-in for System.DirectoryServices.Protocols.SearchRequest (Mono's S.DS.P cannot send requests):
// an LDAP search to send through LdapConnection.
using System.Collections.Generic;

namespace System.DirectoryServices.Protocols
{
    /// <summary>
    /// An LDAP search: base DN, filter, scope, attributes (null: all), size limit and controls.
    /// </summary>
    public class SearchRequest
    {
        /// <summary>
        /// A search of the given attributes (null: all).
        /// </summary>
        public SearchRequest(string distinguishedName, string ldapFilter, SearchScope searchScope, params string[] attributeList)
        {
            DistinguishedName = distinguishedName;
            Filter = ldapFilter;
            Scope = searchScope;
            Attributes = attributeList;
            Controls = new List<DirectoryControl>();
        }

        internal string DistinguishedName { get; private set; }

        internal string Filter { get; private set; }

        internal SearchScope Scope { get; private set; }

        internal string[] Attributes { get; private set; }

        /// <summary>
        /// Above 0: the most entries to return.
        /// </summary>
        public int SizeLimit { get; set; }

        /// <summary>
        /// The request controls.
        /// </summary>
        public List<DirectoryControl> Controls { get; private set; }
    }
}
