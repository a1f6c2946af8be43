namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A group policy object by id and display name.
    /// </summary>
    public class GPO
    {
        #region Properties

        /// <summary>
        /// The GPO's id, "{GUID}"
        /// </summary>
        public string GPOID { get; set; }

        /// <summary>
        /// The GPO's display name
        /// </summary>
        public string DisplayName { get; set; }
        #endregion
    }
}
