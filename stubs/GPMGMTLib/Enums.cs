// Stand-ins for the enumerations of the Group Policy Management COM library GPMGMTLib (gpmgmt.dll),
// which has no counterpart off Windows: the values the code passes.
namespace GPMGMTLib
{
    /// <summary>
    /// What a search criterion compares.
    /// </summary>
    public enum GPMSearchProperty
    {
        gpoID
    }

    /// <summary>
    /// How a search criterion compares.
    /// </summary>
    public enum GPMSearchOperation
    {
        opEquals
    }

    /// <summary>
    /// The format of a report.
    /// </summary>
    public enum GPMReportType
    {
        repHTML
    }

    /// <summary>
    /// The permission a trustee gets on a GPO.
    /// </summary>
    public enum GPMPermissionType
    {
        /// <summary>
        /// Read the GPO and apply it: the trustee is in the GPO's security filter.
        /// </summary>
        permGPOApply
    }

    /// <summary>
    /// The kind of a Resultant Set of Policy query.
    /// </summary>
    public enum GPMRSOPMode
    {
        Planning,
        Logging
    }
}
