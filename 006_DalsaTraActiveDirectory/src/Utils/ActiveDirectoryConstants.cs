namespace DalsaTra.ActiveDirectory.Utils
{
    /// <summary>
    /// Kinds of directory operations, for messages and audit records.
    /// </summary>
    public static class ActiveDirectoryConstants
    {
        /// <summary>
        /// The operation a message reports.
        /// </summary>
        public enum ADOperation
        {
            Create,
            Update,
            Delete,
            Move,
            Remove,
            Delegate,
            Backup,
            BulkCreate,
            BulkUpdate,
            BulkDelete,
            BulkMove,
            BulkBackup
        }

        /// <summary>
        /// The action an audit record describes.
        /// </summary>
        public enum ActionType
        {
            Create,
            Update,
            Delete,
            Restore,
            Backup
        }
    }
}
