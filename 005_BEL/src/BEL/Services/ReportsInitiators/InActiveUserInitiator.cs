using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the inactive users report (RPT_INACTUSR) when it is requested.
    /// </summary>
    public class InActiveUserInitiator : ServiceReportInitiator
    {
        public InActiveUserInitiator() : base("RPT_INACTUSR", 40301)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new InActiveUsersProcessor();
        }
    }
}
