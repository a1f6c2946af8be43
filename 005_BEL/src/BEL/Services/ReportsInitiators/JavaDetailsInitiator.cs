using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the Java details report (RPT_JAVASETTINGS) when it is requested.
    /// </summary>
    public class JavaDetailsInitiator : ServiceReportInitiator
    {
        public JavaDetailsInitiator() : base("RPT_JAVASETTINGS", 40414)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new JavaDetailsProcessor();
        }
    }
}
