using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the details of applications report (RPT_LSTAPPSPATCHESDTLS) when it is requested.
    /// </summary>
    public class DetailsofApplicationsInitiator : ServiceReportInitiator
    {
        public DetailsofApplicationsInitiator() : base("RPT_LSTAPPSPATCHESDTLS", 40416)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new DetailsofApplicationsProcessor();
        }
    }
}
