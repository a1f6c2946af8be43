namespace DalsaTra.ActiveDirectory.Objects.WmiObjects
{
    /// <summary>
    /// A file share of a computer (Win32_Share) and the permission an operation grants or removes.
    /// </summary>
    public class ShareObject : EntryObject
    {
        public string ComputerName { get; set; }
        public string ShareName { get; set; }
        public string ShareFolderPath { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Trustee names, "DOMAIN\name" or "name".
        /// </summary>
        public object[] UsersOrGroups { get; set; }
        /// <summary>
        /// "RemovePermission", or anything else to replace the permission.
        /// </summary>
        public string Operation { get; set; }
        /// <summary>
        /// "FullControl", "Change" or "Read".
        /// </summary>
        public string AccessMask { get; set; }
        /// <summary>
        /// True for an allow entry, false for a deny entry.
        /// </summary>
        public bool Allow { get; set; }
    }
}
