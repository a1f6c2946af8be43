using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the users never logged on report (RPT_NVRLOGONUSR) when it is requested.
    /// </summary>
    public class UsersNeverLoggedOnInitiator : ServiceReportInitiator
    {
        public UsersNeverLoggedOnInitiator() : base("RPT_NVRLOGONUSR", 40305)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new UsersNeverLoggedOnProcessor();
        }
    }
}
