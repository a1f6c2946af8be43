namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// One backup of a group policy object in a backup folder.
    /// </summary>
    public class GPOBackup
    {
        #region Properties

        /// <summary>
        /// The backup's id
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The GPO's display name when it was backed up
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// When the backup was made
        /// </summary>
        public string TimeStamp { get; set; }

        /// <summary>
        /// The backup's comment
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The GPO's domain
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// The GPO's id
        /// </summary>
        public string GPOID { get; set; }
        #endregion
    }
}
