using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using DalsaTra.Persistance;
using MireVo.Reports.ReportBase.Entities;
using SoldeVik.BFL;
using SoldeVik.QueryHelper;

namespace BEL.Services.ReportsWithService
{
    /// <summary>
    /// Reads the requests of the service reports (REPORTS_FROM_SERVICE with its saved domains and
    /// filter parameters, as loaded by GET_REPORTSERVICE_DTLS_BY_REPORTCODE) for the report
    /// processors, and marks the requests that a stopped service left half done as failed.
    /// </summary>
    public class ReportsByServiceManager
    {
        /// <summary>
        /// The text between the values of a multi-valued attribute in a report row.
        /// </summary>
        public static readonly string objectClassSeprator = ", ";

        /// <summary>
        /// The characters that split a multi-valued attribute of a report row into its values.
        /// </summary>
        public static readonly char[] MultiValueSeparator = new char[] { ',', ' ' };

        /// <summary>
        /// The saved domains of the report that are not generated yet (IS_SYNC_COMPLETED not 'Y').
        /// </summary>
        public List<int> GetScheduledDomainForServiceReport(DataSet dsReportWithService)
        {
            List<int> domainIds = new List<int>();
            foreach (DataRow dr in dsReportWithService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
            {
                int domainId = Convert.ToInt32(dr["DOMAIN_ID"]);
                if (dr["IS_SYNC_COMPLETED"].ToString() != "Y" && !domainIds.Contains(domainId))
                {
                    domainIds.Add(domainId);
                }
            }
            return domainIds;
        }

        /// <summary>
        /// The saved values of the report's filter parameters (PARAM_VALUE).
        /// </summary>
        public List<string> GetScheduleConfigParameterValuesForServiceReport(DataSet dsReportWithService)
        {
            return ColumnValues(dsReportWithService, "PARAM_VALUE");
        }

        /// <summary>
        /// The saved values of the report's filter parameters as the user entered them
        /// (UI_PARAM_VALUE).
        /// </summary>
        public List<string> GetScheduleConfigParameterUIValuesForServiceReport(DataSet dsReportWithService)
        {
            return ColumnValues(dsReportWithService, "UI_PARAM_VALUE");
        }

        /// <summary>
        /// The report's attributes (lower-case attribute name, column text): those the users chose
        /// for the report page and those mapped to it.
        /// </summary>
        public Dictionary<string, string> GetAllAttributesForServiceReport(int reportID)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>();
            DataSet ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_ALL_ATTRIBUTE_NAMEANDVALUE_BY_PAGEID"), "ATTRIBUTES", new DBParameter("PAGE_ID", reportID));
            foreach (DataRow dr in ds.Tables["ATTRIBUTES"].Rows)
            {
                if (!attributes.ContainsKey(dr["ATTR_NAME"].ToString()))
                {
                    attributes.Add(dr["ATTR_NAME"].ToString(), dr["ATTRIBUTE_TEXT"].ToString());
                }
            }
            return attributes;
        }

        /// <summary>
        /// The type of the report: the logon history comes from the domain controllers' event
        /// logs, the software and folder reports from the domains' computers (WMI), the permission
        /// reports from the objects' security descriptors (ACL), the others from the directory
        /// (LDAP).
        /// </summary>
        public ReportType GetReportType(string reportCode)
        {
            switch (reportCode)
            {
                case "RPT_USR_LOG_HISTORY":
                    return ReportType.EventLog;
                case "RPT_IEDETAILS":
                case "RPT_JAVASETTINGS":
                case "RPT_LSTAPPSPATCHES":
                case "RPT_LSTAPPSPATCHESDTLS":
                case "RPT_NONINHFLDRFILES":
                    return ReportType.WMI;
                case "RPT_FULLCTRLPERMOBJ":
                case "RPT_NONINHOBJ":
                case "RPT_ACLOFFOREST":
                case "RPT_LSTALLPERMOFGRP":
                case "RPT_SENDASALLOWAUTH":
                    return ReportType.ACL;
                default:
                    return ReportType.LDAP;
            }
        }

        /// <summary>
        /// Marks as failed the requests that a processor claimed (IS_SCHEDULED 'N') but never
        /// finished (REPORT_STATUS not 'Y'), e.g. when the service was stopped during the run.
        /// </summary>
        public void UpdateServiceBasedReportStatus()
        {
            DataSet ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", "IS_SCHEDULED='N' AND (REPORT_STATUS IS NULL OR REPORT_STATUS NOT IN ('Y','F'))"), "REPORTS_FROM_SERVICE");
            DataTable dt = ds.Tables["REPORTS_FROM_SERVICE"];
            dt.PrimaryKey = new DataColumn[] { dt.Columns["REPORTS_FROM_SERVICE_ID"] };
            foreach (DataRow dr in dt.Rows)
            {
                dr["REPORT_STATUS"] = "F";
                dr["STATUS_MESSAGE"] = "Failed";
                dr["LAST_UPDT_BY"] = "1";
                dr["LAST_UPDT_DATE"] = DateTime.Now;
            }
            new MasterFacade().Update(ds, "REPORTS_FROM_SERVICE", "TABLE_GENERAL", new GenericPrincipal(new GenericIdentity("1"), null));
        }

        private static List<string> ColumnValues(DataSet dsReportWithService, string column)
        {
            List<string> values = new List<string>();
            foreach (DataRow dr in dsReportWithService.Tables["RPT_SERVICE_SAVED_FILTER_PARAMS"].Rows)
            {
                values.Add(dr[column].ToString());
            }
            return values;
        }
    }
}
