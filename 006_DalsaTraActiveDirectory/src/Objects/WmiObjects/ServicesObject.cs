namespace DalsaTra.ActiveDirectory.Objects.WmiObjects
{
    /// <summary>
    /// A Windows service of a computer (Win32_Service).
    /// </summary>
    public class ServicesObject : EntryObject
    {
        public string ComputerName { get; set; }
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string InstallDate { get; set; }
        public string PathName { get; set; }
        /// <summary>
        /// The start mode, e.g. "Auto", "Manual", "Disabled".
        /// </summary>
        public string StartUpType { get; set; }
        public string LogOnAs { get; set; }
        public string StartPassword { get; set; }
        public string State { get; set; }
        public bool DesktopInteract { get; set; }
    }
}
