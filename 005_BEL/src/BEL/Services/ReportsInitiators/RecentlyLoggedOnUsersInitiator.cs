using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the recently logged on users report (RPT_RCNTLOGONUSR) when it is requested.
    /// </summary>
    public class RecentlyLoggedOnUsersInitiator : ServiceReportInitiator
    {
        public RecentlyLoggedOnUsersInitiator() : base("RPT_RCNTLOGONUSR", 40302)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new RecentlyLoggedOnUsersProcessor();
        }
    }
}
