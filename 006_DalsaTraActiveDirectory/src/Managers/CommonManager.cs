using System;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// Lookups shared by the managers.
    /// </summary>
    public class CommonManager : BaseManager
    {
        public CommonManager(int domainId, IUser iUser)
        {
            DomainId = domainId;
            IUser = iUser;
        }

        /// <summary>
        /// The distinguished name of the object with the objectGUID.
        /// </summary>
        public string GetDistinguishedName(Guid objectGuid)
        {
            using (ActiveDirectoryAccess access = new ActiveDirectoryAccess(DomainId, objectGuid.ToString(), IUser))
            {
                return access.DirectoryEntry.Properties["distinguishedName"].Value.ToString();
            }
        }
    }
}
