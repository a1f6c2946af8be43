using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the non inheritable folders or files report (RPT_NONINHFLDRFILES) when it is requested.
    /// </summary>
    public class NonInheritableFoldersOrFilesInitiator : ServiceReportInitiator
    {
        public NonInheritableFoldersOrFilesInitiator() : base("RPT_NONINHFLDRFILES", 40805)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new NonInheritableFoldersOrFilesProcessor();
        }
    }
}
