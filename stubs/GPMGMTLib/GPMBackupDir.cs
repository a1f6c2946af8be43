// Stand-in for the backup folder object of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: a folder holding one sub-folder per backup,
// named by the backup's id.
using System.IO;
using System.Linq;

namespace GPMGMTLib
{
    /// <summary>
    /// A folder of GPO backups.
    /// </summary>
    public class GPMBackupDir
    {
        private readonly string path;

        internal GPMBackupDir(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// The backup with the id; fails when the folder has none.
        /// </summary>
        public GPMBackup GetBackup(string backupId)
        {
            return GPMBackup.Load(Path.Combine(path, GPMSearchCriteria.Id(backupId)));
        }

        /// <summary>
        /// The folder's backups that meet the criteria.
        /// </summary>
        public GPMBackupCollection SearchBackups(GPMSearchCriteria criteria)
        {
            return new GPMBackupCollection(Directory.GetDirectories(path).Where(GPMBackup.IsBackup).Select(GPMBackup.Load).Where(b => criteria.Matches(b.GPOID)).ToList());
        }
    }
}
