namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the Java details report (the Java version on each computer of the domain) for each
    /// scheduled domain and stores the rows in JAVA_DETAILS_REPORT.
    /// </summary>
    public class JavaDetailsProcessor : ServiceReportProcessor
    {
        public JavaDetailsProcessor() : base("JAVA_DETAILS_REPORT")
        {
        }
    }
}
