using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the active users report (RPT_ACTUSR) when it is requested.
    /// </summary>
    public class ActiveUsersInitiator : ServiceReportInitiator
    {
        public ActiveUsersInitiator() : base("RPT_ACTUSR", 40307)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new ActiveUsersProcessor();
        }
    }
}
