using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the users logon history report (RPT_USR_LOG_HISTORY) when it is requested.
    /// </summary>
    public class UsersLogonHistoryInitiator : ServiceReportInitiator
    {
        public UsersLogonHistoryInitiator() : base("RPT_USR_LOG_HISTORY", 40306)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new UsersLogonHistoryProcessor();
        }
    }
}
