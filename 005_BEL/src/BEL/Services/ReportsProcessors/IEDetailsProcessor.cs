namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the Internet Explorer details report (the version on each computer of the domain) for
    /// each scheduled domain and stores the rows in IE_DETAILS_REPORT.
    /// </summary>
    public class IEDetailsProcessor : ServiceReportProcessor
    {
        public IEDetailsProcessor() : base("IE_DETAILS_REPORT")
        {
        }
    }
}
