namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the access control list of the forest (the entries on the heads of the domain,
    /// configuration and schema partitions) for each scheduled domain and stores the rows in
    /// SECURITY_STATUS_ACL_REPORTS.
    /// </summary>
    public class AccessControlListForForestProcessor : ServiceReportProcessor
    {
        public AccessControlListForForestProcessor() : base("SECURITY_STATUS_ACL_REPORTS")
        {
        }
    }
}
