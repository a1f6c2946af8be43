namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the report of the directory objects that inherit no permissions from their parent (the
    /// entries of their access control lists) for each scheduled domain and stores the rows in
    /// SECURITY_STATUS_ACL_REPORTS.
    /// </summary>
    public class NonInheritableObjectsProcessor : ServiceReportProcessor
    {
        public NonInheritableObjectsProcessor() : base("SECURITY_STATUS_ACL_REPORTS")
        {
        }
    }
}
