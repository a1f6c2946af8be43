namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A group policy object and one of its backups, as the GPO pages pass them to GPMGMTManager.
    /// </summary>
    public class GPMGMT
    {
        #region Properties

        /// <summary>
        /// The GPO's id, "{GUID}"
        /// </summary>
        public string GPOId { get; set; }

        /// <summary>
        /// The GPO's display name
        /// </summary>
        public string GPOName { get; set; }

        /// <summary>
        /// The display name of a copy made by CopyGPO
        /// </summary>
        public string DispalyName { get; set; }

        /// <summary>
        /// The folder that holds the backups
        /// </summary>
        public string BackupPath { get; set; }

        /// <summary>
        /// The id of a backup in BackupPath, "{GUID}"
        /// </summary>
        public string BackupID { get; set; }

        /// <summary>
        /// The comment of a new backup
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The file an HTML report is written to
        /// </summary>
        public string FilePathHtml { get; set; }
        #endregion
    }
}
