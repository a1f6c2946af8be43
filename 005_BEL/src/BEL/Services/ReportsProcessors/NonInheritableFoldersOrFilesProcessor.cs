namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds the report of the folders and files on the computers of the domain that inherit no
    /// permissions from their parent (the entries of their access control lists) for each scheduled
    /// domain and stores the rows in SECURITY_STATUS_NTFS_REPORTS.
    /// </summary>
    public class NonInheritableFoldersOrFilesProcessor : ServiceReportProcessor
    {
        public NonInheritableFoldersOrFilesProcessor() : base("SECURITY_STATUS_NTFS_REPORTS")
        {
        }
    }
}
