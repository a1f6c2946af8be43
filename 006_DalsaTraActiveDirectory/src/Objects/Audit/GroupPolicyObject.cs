namespace DalsaTra.ActiveDirectory.Objects.Audit
{
    /// <summary>
    /// The audit record of a security filter applied to a group policy object.
    /// </summary>
    public class GroupPolicyObject
    {
        #region Properties

        /// <summary>
        /// The GPO's display name
        /// </summary>
        public string GPOName { get; set; }

        /// <summary>
        /// The account the GPO now applies to, and its class
        /// </summary>
        public string AppliedObject { get; set; }

        /// <summary>
        /// The GPO's id
        /// </summary>
        public string GPOID { get; set; }
        #endregion
    }
}
