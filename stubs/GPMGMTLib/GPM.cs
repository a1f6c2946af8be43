// Stand-in for the Group Policy Management COM library GPMGMTLib (gpmgmt.dll of the Group Policy
// Management Console), which has no counterpart off Windows. GPOs are the groupPolicyContainer
// objects under CN=Policies,CN=System of the domain controller (their SYSVOL files are not kept),
// backups and reports are files in the folders the caller names, and Resultant Set of Policy is
// worked out from the GPOs linked above a user and a computer.
namespace GPMGMTLib
{
    /// <summary>
    /// The entry object: domains, backup folders, search criteria, permissions and RSoP queries.
    /// </summary>
    public class GPM
    {
        public GPMConstants GetConstants()
        {
            return new GPMConstants();
        }

        /// <summary>
        /// The domain of the DNS name on the given domain controller ("" for the directory
        /// stand-in's default server); flags are not needed here.
        /// </summary>
        public GPMDomain GetDomain(string domainName, string domainController, int flags)
        {
            return new GPMDomain(new GpmDirectory(domainController, domainName));
        }

        /// <summary>
        /// A backup folder (created by the first backup into it).
        /// </summary>
        public GPMBackupDir GetBackupDir(string backupDir)
        {
            return new GPMBackupDir(backupDir);
        }

        public GPMSearchCriteria CreateSearchCriteria()
        {
            return new GPMSearchCriteria();
        }

        /// <summary>
        /// A permission for a trustee ("DOMAIN\name", a DN or a SID string); permGPOApply is the
        /// only kind.
        /// </summary>
        public GPMPermission CreatePermission(string trustee, GPMPermissionType permission, bool inheritable)
        {
            return new GPMPermission(trustee, inheritable);
        }

        /// <summary>
        /// A Resultant Set of Policy query; the namespace and flags are not needed here.
        /// </summary>
        public GPMRSOP GetRSOP(GPMRSOPMode mode, string rsopNamespace, int flags)
        {
            return new GPMRSOP(mode);
        }
    }
}
