/*
 * Holds the delegation settings of one directory object: the target's GUID and name, its owner,
 * the trustee names, and two forms of its access control list. DataContract serialization includes
 * only the four DataMember properties, so both ACL forms are left out.
 */
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.Serialization;
using System.Security.Principal;

using ActiveDs;

using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Filters;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DataContract()]
    public class Delegation
    {
        [DataMember]
        public string ApplyToGuid { get; set; }
        [DataMember]
        public string ApplyToName { get; set; }
        [DataMember]
        public string Owner { get; set; }
        [DataMember]
        public List<string> Trustees { get; set; }
        public AccessControlList AccessControlList { get; set; }
        public IADsAccessControlList IADsAccessControlList { get; set; }
    }
}
