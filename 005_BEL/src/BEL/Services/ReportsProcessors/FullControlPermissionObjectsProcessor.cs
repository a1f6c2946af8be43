namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the report of the permissions granting full control on directory objects for each
    /// scheduled domain and stores the rows in SECURITY_STATUS_ACL_REPORTS.
    /// </summary>
    public class FullControlPermissionObjectsProcessor : ServiceReportProcessor
    {
        public FullControlPermissionObjectsProcessor() : base("SECURITY_STATUS_ACL_REPORTS")
        {
        }
    }
}
