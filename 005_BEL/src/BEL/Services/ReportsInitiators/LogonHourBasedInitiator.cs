using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the logon hour based report (RPT_LOGONHRBSDUSR) when it is requested.
    /// </summary>
    public class LogonHourBasedInitiator : ServiceReportInitiator
    {
        public LogonHourBasedInitiator() : base("RPT_LOGONHRBSDUSR", 40304)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new LogonHourBasedProcessor();
        }
    }
}
