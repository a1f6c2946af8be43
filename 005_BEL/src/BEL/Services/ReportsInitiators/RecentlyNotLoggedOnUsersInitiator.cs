using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the recently not logged on users report (RPT_RCNTNOTLOGONUSR) when it is requested.
    /// </summary>
    public class RecentlyNotLoggedOnUsersInitiator : ServiceReportInitiator
    {
        public RecentlyNotLoggedOnUsersInitiator() : base("RPT_RCNTNOTLOGONUSR", 40303)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new RecentlyNotLoggedOnUsersProcessor();
        }
    }
}
