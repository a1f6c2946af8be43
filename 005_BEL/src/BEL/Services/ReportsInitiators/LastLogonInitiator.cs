using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the last logon report (RPT_LSTLOGONUSR) when it is requested.
    /// </summary>
    public class LastLogonInitiator : ServiceReportInitiator
    {
        public LastLogonInitiator() : base("RPT_LSTLOGONUSR", 40308)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new LastLogonProcessor();
        }
    }
}
