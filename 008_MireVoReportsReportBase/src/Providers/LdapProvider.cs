/*
 * Builds LDAP reports from a set of report parameters. Each GenerateReport overload first settles
 * the filter string: it takes the parameters' own Filter, or calls ParseReportFilter when that is
 * null or empty, and then repairs the § character. The DataTable overload sends the two
 * password-expiry reports to LdapPasswordProvider and every other report to ReportManager, along
 * with the caller's result mapper. The list overload hands the filter to GetReportData, which asks
 * ReportManager for ReportObject records. The public Filter field holds the last filter worked
 * out, and each call overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.Utils;
using MireVo.Reports.ReportBase.Entities;

namespace MireVo.Reports.ReportBase.Providers
{
    public class LdapProvider : ReportProvider
    {
        /// <summary>
        /// Holds the filter of the latest GenerateReport call on this instance; it starts empty and
        /// is replaced, not appended to, on every call.
        /// </summary>
        public string Filter = string.Empty;

        /// <summary>
        /// Generates report from LDAP Provider.
        /// </summary>
        /// <param name="reportParameters"></param>
        /// <returns></returns>
        public override DataTable GenerateReport(ReportParameters reportParameters, IResultMapper resultMapper)
        {
            DataTable dataTable = new DataTable();
            if (string.IsNullOrEmpty(reportParameters.Filter))
            {
                Filter = ParseReportFilter(reportParameters);
            }
            else
            {
                Filter = reportParameters.Filter;
            }

            // Â§ is the form § takes when its UTF-8 bytes are read as Latin-1 or Windows-1252;
            // turning it back restores § in the filter before it reaches the query.
            if (Filter.Contains("Â§"))
            {
                Filter = Filter.Replace("Â§", "§");
            }

            // The first entry of Domains picks the domain the manager is built for, so Domains
            // must hold at least one entry; the whole list still goes to GetReportData below.
            ReportManager rptMgr = new ReportManager(reportParameters.Domains[0], reportParameters.IUser);

            // The password markers are looked up in FilterParameters. When both are present, the
            // soon-to-expire report wins and the passwordexpired marker stays in the list.
            if (reportParameters.FilterParameters.Contains("soontoexpirepasswords") || reportParameters.FilterParameters.Contains("passwordexpired"))
            {
                LdapPasswordProvider ldapPasswordProvider = new LdapPasswordProvider();
                if (reportParameters.FilterParameters.Contains("soontoexpirepasswords"))
                {
                    // Removing the marker and setting PageCode change the caller's
                    // ReportParameters object, so the caller still sees both changes after this
                    // method returns.
                    reportParameters.FilterParameters.Remove("soontoexpirepasswords");
                    reportParameters.PageCode = "RPT_SNTOEXPUSRPWD";
                    dataTable = ldapPasswordProvider.GetReportData(reportParameters, reportParameters.Filter, resultMapper);
                }
                else if (reportParameters.FilterParameters.Contains("passwordexpired"))
                {
                    reportParameters.FilterParameters.Remove("passwordexpired");
                    reportParameters.PageCode = "PRT_PWDEXPUSR";
                    dataTable = ldapPasswordProvider.GetReportData(reportParameters, reportParameters.Filter, resultMapper);
                }
            }
            else
            {
                dataTable = rptMgr.GetReportData(Filter, reportParameters.ReportAttributes, reportParameters.Domains, resultMapper, reportParameters.OUs, false);
            }

            return dataTable;
        }


        /// <summary>
        /// Generates report from LDAP Provider.
        /// </summary>
        /// <param name="reportParameters"></param>
        /// <returns></returns>
        public override List<ReportObject> GenerateReport(ReportParameters reportParameters)
        {
            if (string.IsNullOrEmpty(reportParameters.Filter))
            {
                Filter = ParseReportFilter(reportParameters);
            }
            else
            {
                Filter = reportParameters.Filter;
            }

            if (Filter.Contains("Â§"))
            {
                Filter = Filter.Replace("Â§", "§");
            }
            return GetReportData(reportParameters, Filter);
        }

        /// <summary>
        /// Method to get report data
        /// </summary>
        /// <param name="reportParameters">ReportParameters object</param>
        /// <param name="reportFilter">Report Filter sring to identify data</param>
        /// <returns>List of ReportObjects.</returns>
        public override List<ReportObject> GetReportData(ReportParameters reportParameters, string reportFilter)
        {
            List<ReportObject> objectRecords = new List<ReportObject>();
            // A failed query reaches the caller, as it does from GenerateReport with a result
            // mapper; it does not come back as an empty list.
            try
            {
                try
                {
                    // A new manager is built on every call. As in GenerateReport, the first domain
                    // selects the manager, while the full Domains and OUs lists are handed to the
                    // query.
                    ReportManager rptMgr = new ReportManager(reportParameters.Domains[0], reportParameters.IUser);
                    objectRecords.AddRange(rptMgr.GetReportData<ReportObject>(reportFilter, reportParameters.ReportAttributes, reportParameters.Domains, reportParameters.OUs));
                }
                catch (Exception)
                {
                    throw;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return objectRecords;
        }



    }
}
