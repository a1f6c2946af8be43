namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the details of the applications installed on each computer of the domain for each
    /// scheduled domain and stores the rows in DETAILSOF_APPLICATIONS_PATCHES_REPORT.
    /// </summary>
    public class DetailsofApplicationsProcessor : ServiceReportProcessor
    {
        public DetailsofApplicationsProcessor() : base("DETAILSOF_APPLICATIONS_PATCHES_REPORT")
        {
        }
    }
}
