namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the report of the Send As and Allowed To Authenticate permissions on directory objects
    /// for each scheduled domain and stores the rows in SECURITY_STATUS_ACL_REPORTS.
    /// </summary>
    public class SendAsAndAllowToAuthProcessor : ServiceReportProcessor
    {
        public SendAsAndAllowToAuthProcessor() : base("SECURITY_STATUS_ACL_REPORTS")
        {
        }
    }
}
