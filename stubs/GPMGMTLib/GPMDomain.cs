// Stand-in for the domain object of the Group Policy Management COM library GPMGMTLib (gpmgmt.dll),
// which has no counterpart off Windows: the GPOs of a domain, as groupPolicyContainer objects under
// its CN=Policies,CN=System.
using System.DirectoryServices;
using System.Linq;

namespace GPMGMTLib
{
    /// <summary>
    /// A domain: search of its GPOs, restore of backups, and the creation of GPOs for copies and
    /// restores.
    /// </summary>
    public class GPMDomain : IGPMDomain
    {
        internal GPMDomain(GpmDirectory directory)
        {
            Directory = directory;
        }

        internal GpmDirectory Directory { get; private set; }

        /// <summary>
        /// The domain's GPOs that meet the criteria.
        /// </summary>
        public GPMGPOCollection SearchGPOs(GPMSearchCriteria criteria)
        {
            return new GPMGPOCollection(Directory.Search(Directory.PoliciesDn, "(objectClass=groupPolicyContainer)", "cn")
                .Select(r => (string)GpmDirectory.Value(r, "cn")).Where(criteria.Matches).Select(id => new GPMGPO(this, id)).ToList());
        }

        /// <summary>
        /// Puts the GPO of the backup back as it was backed up, with its id, name, settings and
        /// permissions; a deleted GPO is created again. The result is the GPO.
        /// </summary>
        public GPMResult RestoreGPO(GPMBackup backup, int flags, ref object progress, out object cancel)
        {
            cancel = null;
            if (Directory.Search(Directory.PoliciesDn, "(&(objectClass=groupPolicyContainer)(cn=" + backup.GPOID + "))", "cn").Count == 0)
            {
                Create(backup.GPOID, backup.GPODisplayName);
            }
            GPMGPO gpo = new GPMGPO(this, backup.GPOID);
            gpo.Write(backup.Settings, backup.GPODisplayName, backup.SecurityDescriptor);
            return new GPMResult(gpo);
        }

        /// <summary>
        /// Creates an empty GPO with the id and name: its groupPolicyContainer with the User and
        /// Machine containers, permissions from the schema's default.
        /// </summary>
        internal GPMGPO Create(string id, string displayName)
        {
            using (DirectoryEntry policies = Directory.Entry(Directory.PoliciesDn))
            using (DirectoryEntry gpc = policies.Children.Add("CN=" + id, "groupPolicyContainer"))
            {
                gpc.Properties["displayName"].Value = displayName;
                gpc.Properties["gPCFileSysPath"].Value = @"\\" + Directory.DomainName + @"\SysVol\" + Directory.DomainName + @"\Policies\" + id;
                gpc.Properties["gPCFunctionalityVersion"].Value = 2;
                gpc.Properties["flags"].Value = 0;
                gpc.Properties["versionNumber"].Value = 0;
                gpc.CommitChanges();
                foreach (string part in new[] { "CN=User", "CN=Machine" })
                {
                    using (DirectoryEntry container = gpc.Children.Add(part, "container"))
                    {
                        container.CommitChanges();
                    }
                }
            }
            return new GPMGPO(this, id);
        }
    }
}
