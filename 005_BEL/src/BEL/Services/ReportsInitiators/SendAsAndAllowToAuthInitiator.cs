using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the Send As and Allowed To Authenticate report (RPT_SENDASALLOWAUTH) when it is requested.
    /// </summary>
    public class SendAsAndAllowToAuthInitiator : ServiceReportInitiator
    {
        public SendAsAndAllowToAuthInitiator() : base("RPT_SENDASALLOWAUTH", 40806)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new SendAsAndAllowToAuthProcessor();
        }

        /// <summary>
        /// Runs the report when it is requested, as ProcessServiceReport does.
        /// </summary>
        public void GenerateReportIfSheduled()
        {
            ProcessServiceReport();
        }
    }
}
