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
            ReportProvider provider;
            switch (reportParameters.ReportType)
            {
                case ReportType.EventLog:
                    provider = new EventLogProvider();
                    break;
                case ReportType.WMI:
                    provider = new WmiProvider();
                    break;
                case ReportType.ACL:
                    provider = new AclProvider();
                    break;
                default:
                    provider = new LdapProvider();
                    break;
            }
            return provider.GenerateReport(reportParameters, resultMapper);
        }
    }
}
