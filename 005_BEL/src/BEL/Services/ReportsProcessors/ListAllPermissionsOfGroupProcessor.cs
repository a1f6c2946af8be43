namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the report of all permissions of the groups named among the filter parameters on the
    /// directory objects for each scheduled domain and stores the rows in
    /// SECURITY_STATUS_ACL_REPORTS.
    /// </summary>
    public class ListAllPermissionsOfGroupProcessor : ServiceReportProcessor
    {
        public ListAllPermissionsOfGroupProcessor() : base("SECURITY_STATUS_ACL_REPORTS")
        {
        }
    }
}
