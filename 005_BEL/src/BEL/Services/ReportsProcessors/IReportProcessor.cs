using System.Collections.Generic;
using System.Data;
using System.Security.Principal;

namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Generates a service report for its saved domains, stores the rows in the report's table and
    /// keeps the request's status in REPORTS_FROM_SERVICE and RPT_SERVICE_SAVED_DOMAINS.
    /// </summary>
    public interface IReportProcessor
    {
        string GenerateReoprt(int reportID, string reportCode);

        string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal);

        string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal, string reportStatus = null);

        string UpdateDomainReportStatusInDatabase(string userGuid, List<int> domainIds, string ReportCode, int reportId, IPrincipal iPrincipal);
    }
}
