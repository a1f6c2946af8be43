namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Generates the report of the users who never logged on from the scheduled service. The
    /// report's users are those its page filter selects, so it is processed as the inactive users
    /// report is: its rows are stored in USER_LOGON_REPORTS under its own report id and code.
    /// </summary>
    public class UsersNeverLoggedOnProcessor : InActiveUsersProcessor
    {
    }
}
