using System.Data;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;
using MireVo.Reports.ReportBase.Providers;

namespace MireVo.Reports.ReportBase
{
    /// <summary>
    /// Generates a report through the provider of its report type.
    /// </summary>
    public static class ReportBaseManager
    {
        /// <summary>
        /// The report's rows, mapped by the result mapper.
        /// </summary>
        public static DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            ReportProvider provider = reportParameters.ReportType == ReportType.EventLog ? (ReportProvider)new EventLogProvider() : new LdapProvider();
            return provider.GenerateReport(reportParameters, resultMapper);
        }
    }
}
