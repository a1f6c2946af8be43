namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Generates the recently logged on users report from the scheduled service. The report's
    /// users are those its page filter and saved filter parameters select, so it is processed as
    /// the active users report is: its rows are stored in USER_LOGON_REPORTS under its own report
    /// id and code.
    /// </summary>
    public class RecentlyLoggedOnUsersProcessor : ActiveUsersProcessor
    {
    }
}
