using System.Security.Principal;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Conversions of directory search values.
    /// </summary>
    public class SearchLdapManager : BaseManager
    {
        public SearchLdapManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// An objectSid value as text, e.g. "S-1-5-21-...-1105".
        /// </summary>
        public string ObjectSidToString(byte[] sid)
        {
            return new SecurityIdentifier(sid, 0).Value;
        }
    }
}
