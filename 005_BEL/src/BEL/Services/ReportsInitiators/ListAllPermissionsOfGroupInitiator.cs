using BEL.Services.ReportsProcessors;

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// Runs the all permissions of a group report (RPT_LSTALLPERMOFGRP) when it is requested.
    /// </summary>
    public class ListAllPermissionsOfGroupInitiator : ServiceReportInitiator
    {
        public ListAllPermissionsOfGroupInitiator() : base("RPT_LSTALLPERMOFGRP", 40804)
        {
        }

        protected override IReportProcessor CreateProcessor()
        {
            return new ListAllPermissionsOfGroupProcessor();
        }
    }
}
