namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the users logon history report (the logon events of the domain controllers) for each
    /// scheduled domain and stores the rows in USER_LOGON_HISTORY_REPORT.
    /// </summary>
    public class UsersLogonHistoryProcessor : ServiceReportProcessor
    {
        public UsersLogonHistoryProcessor() : base("USER_LOGON_HISTORY_REPORT")
        {
        }
    }
}
