namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A Resultant Set of Policy query and the file its HTML report goes to.
    /// </summary>
    public class RSOP
    {
        #region Properties

        /// <summary>
        /// Planning or logging
        /// </summary>
        public RSoPMode Mode { get; set; }

        /// <summary>
        /// The computer's name without domain; "" for none
        /// </summary>
        public string ComputerName { get; set; }

        /// <summary>
        /// The user's logon name without domain; "" for none
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// The container the computer is placed in for planning
        /// </summary>
        public string ComputerDN { get; set; }

        /// <summary>
        /// The file the report is written to
        /// </summary>
        public string FilePath { get; set; }
        #endregion
    }
}
