using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the list of applications report (RPT_LSTAPPSPATCHES) when it is requested.
    /// </summary>
    public class ListofApplicationsInitiator : ServiceReportInitiator
    {
        public ListofApplicationsInitiator() : base("RPT_LSTAPPSPATCHES", 40415)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new ListofApplicationsProcessor();
        }
    }
}
