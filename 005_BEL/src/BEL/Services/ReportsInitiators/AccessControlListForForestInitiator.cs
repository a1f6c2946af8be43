using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the access control list of the forest report (RPT_ACLOFFOREST) when it is requested.
    /// </summary>
    public class AccessControlListForForestInitiator : ServiceReportInitiator
    {
        public AccessControlListForForestInitiator() : base("RPT_ACLOFFOREST", 40803)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new AccessControlListForForestProcessor();
        }
    }
}
