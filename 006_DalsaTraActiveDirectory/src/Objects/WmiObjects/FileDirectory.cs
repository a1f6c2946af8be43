namespace DalsaTra.ActiveDirectory.Objects.WmiObjects
{
    /// <summary>
    /// A file or folder of a computer (CIM_DataFile / Win32_Directory) and the change asked for it.
    /// </summary>
    public class FileDirectory : EntryObject
    {
        public string ComputerName { get; set; }
        /// <summary>
        /// Full path, backslashes doubled as in a WQL string, e.g. "c:\\temp\\a.txt".
        /// </summary>
        public string SourcePath { get; set; }
        /// <summary>
        /// Target path of a copy or rename.
        /// </summary>
        public string DestinationPath { get; set; }
        /// <summary>
        /// "DeleteFile", or a name containing "Directory" (a folder, else a file) and "Copy" or "Rename".
        /// </summary>
        public string ActionType { get; set; }
    }
}
