// Stand-in for the backup collection of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: the backups a search found.
using System.Collections;
using System.Collections.Generic;

namespace GPMGMTLib
{
    /// <summary>
    /// Backups of a backup folder.
    /// </summary>
    public class GPMBackupCollection : IEnumerable
    {
        private readonly List<GPMBackup> items;

        internal GPMBackupCollection(List<GPMBackup> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
