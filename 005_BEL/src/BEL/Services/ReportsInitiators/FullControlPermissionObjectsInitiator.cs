using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the full control permission objects report (RPT_FULLCTRLPERMOBJ) when it is requested.
    /// </summary>
    public class FullControlPermissionObjectsInitiator : ServiceReportInitiator
    {
        public FullControlPermissionObjectsInitiator() : base("RPT_FULLCTRLPERMOBJ", 40801)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new FullControlPermissionObjectsProcessor();
        }
    }
}
