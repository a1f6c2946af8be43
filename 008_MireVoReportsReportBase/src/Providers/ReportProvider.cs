using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;
using MireVo.Reports.ReportBase.Utils;

namespace MireVo.Reports.ReportBase.Providers
{
    /// <summary>
    /// A source of report rows; each provider overrides the forms it serves (the others give no
    /// rows).
    /// </summary>
    public class ReportProvider
    {
        public virtual DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            return new DataTable();
        }

        public virtual List<ReportObject> GenerateReport(ReportParameters reportParameters)
        {
            return new List<ReportObject>();
        }

        public virtual List<ReportObject> GetReportData(ReportParameters reportParameters, string reportFilter)
        {
            return new List<ReportObject>();
        }

        /// <summary>
        /// The rows (attribute -> value) as a table with one column per report attribute (attribute
        /// -> column; "inherited" holds a flag).
        /// </summary>
        protected static DataTable Table(Dictionary<string, string> attributes, List<Dictionary<string, object>> rows)
        {
            DataTable dataTable = new DataTable();
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                dataTable.Columns.Add(attribute.Value, attribute.Key == "inherited" ? typeof(bool) : typeof(string));
            }
            foreach (Dictionary<string, object> values in rows)
            {
                DataRow row = dataTable.NewRow();
                foreach (KeyValuePair<string, string> attribute in attributes)
                {
                    object value;
                    if (values.TryGetValue(attribute.Key, out value) && value != null)
                    {
                        row[attribute.Value] = value;
                    }
                }
                dataTable.Rows.Add(row);
            }
            return dataTable;
        }

        /// <summary>
        /// The page's stored LDAP filter, narrowed by the filter parameters that are LDAP filters
        /// themselves (other values, such as markers and numbers, are left to the providers).
        /// </summary>
        public string ParseReportFilter(ReportParameters reportParameters)
        {
            string filter = ReportHelper.GetReportfilter(reportParameters);
            List<string> parts = (reportParameters.FilterParameters ?? new List<string>()).Where(p => p.StartsWith("(", StringComparison.Ordinal)).ToList();
            return parts.Count == 0 ? filter : "(&" + filter + string.Concat(parts) + ")";
        }
    }
}
