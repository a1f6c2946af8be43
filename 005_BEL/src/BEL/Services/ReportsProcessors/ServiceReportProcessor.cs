/*
 * Runs one report request queued for the service. GenerateReoprt loads the request by report code
 * and marks it claimed. For each scheduled domain it builds ReportParameters, has
 * ReportBaseManager generate a DataTable, and passes that table to DumpDataToDatabase, which
 * replaces the domain's stored rows. Each domain is then marked done, whether it succeeded or not,
 * and the whole request is marked done at the end. The methods share the fields iUser, objMaster
 * and objReportByServiceManager; each is set at the start of a method and cleared in its finally,
 * so one instance must not run two reports at once.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Principal;
using BEL.Services.ReportsWithService;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using MireVo.Reports.ReportBase;
using MireVo.Reports.ReportBase.Entities;
using SoldeVik.BFL;
using SoldeVik.Logger;
using SoldeVik.QueryHelper;

namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Builds a service report with its report attributes by the provider of its report type for
    /// each scheduled domain and stores the rows in the report's table (key column: the table's
    /// name + "_ID"), keyed by report id, report code and domain.
    /// </summary>
    public class ServiceReportProcessor : IReportProcessor
    {
        /// <summary>
        /// Names given, in this order, to the tables returned by the details query. GenerateReoprt
        /// reads REPORTS_FROM_SERVICE by name, and the whole set is passed to the manager's domain
        /// and filter lookups.
        /// </summary>
        private string[] serviceTables = new string[] { "REPORTS_FROM_SERVICE", "RPT_SERVICE_SAVED_DOMAINS", "RPT_SERVICE_SAVED_FILTER_PARAMS" };
        /// <summary>
        /// The table the rows are stored in, and also the prefix of its key column: for a
        /// reportTable named T, the key column is T_ID.
        /// </summary>
        private readonly string reportTable;
        /// <summary>
        /// Set in GenerateReoprt and handed to the report generator as the user it runs as.
        /// </summary>
        private IUser iUser;
        /// <summary>
        /// Set by each write method and nulled in its finally, so it holds a facade only while one
        /// write is running.
        /// </summary>
        private MasterFacade objMaster;
        private ReportsByServiceManager objReportByServiceManager;

        /// <summary>
        /// A processor that stores its rows in the table.
        /// </summary>
        public ServiceReportProcessor(string reportTable)
        {
            this.reportTable = reportTable;
        }

        /// <summary>
        /// Claims the request, generates and stores the report of each scheduled domain (a failed
        /// domain is logged and marked done like the others), then marks the request done.
        /// </summary>
        public string GenerateReoprt(int reportID, string reportCode)
        {
            string retValue = string.Empty;
            string userGuid = string.Empty;
            DataSet ds = null;
            try
            {
                // The report is generated as a fixed super-admin user with impersonation on. The
                // request's owner, read into userGuid below, is used only for stamps and for the
                // principal passed to the writes.
                iUser = new DalsaTra.Entities.User();
                iUser.UserName = "admin";
                iUser.IsSuperAdmin = true;
                iUser.ImpersonationEnabled = true;
                iUser.UserGuid = "1";
                objReportByServiceManager = new ReportsByServiceManager();

                DBParameter pReportCode = new DBParameter("REPORT_CODE", reportCode);
                // One query fills the three tables named in serviceTables, selected by report
                // code.
                ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTSERVICE_DTLS_BY_REPORTCODE"), this.serviceTables, pReportCode);

                // The owner comes from the first request row. With no row, Rows[0] throws; the
                // outer catch logs it, and nothing is claimed or marked.
                userGuid = ds.Tables["REPORTS_FROM_SERVICE"].Rows[0]["USER_GUID"].ToString();
                // A principal with no roles, built from the owner's GUID and passed to every write
                // that follows.
                GenericPrincipal userPrincipal = new GenericPrincipal(new GenericIdentity(userGuid), null);

                // Claims the request before any work: IS_SCHEDULED becomes 'N' with an empty
                // message. REPORT_STATUS is left as it is, because reportStatus is null.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal);

                // Each domain has its own try, so a failing domain is logged and the remaining
                // domains still run.
                foreach (int domainId in objReportByServiceManager.GetScheduledDomainForServiceReport(ds))
                {
                    try
                    {
                        // Only Domains differs between iterations; the filter values, report type
                        // and attributes are fetched again for each domain.
                        ReportParameters sourceParameters = new ReportParameters
                        {
                            Domains = new List<int>() { domainId },
                            PageCode = reportCode,
                            FilterParameters = objReportByServiceManager.GetScheduleConfigParameterValuesForServiceReport(ds),
                            IUser = iUser,
                            ReportType = objReportByServiceManager.GetReportType(reportCode),
                            ReportAttributes = objReportByServiceManager.GetAllAttributesForServiceReport(reportID)
                        };
                        DataTable dtReport = ReportBaseManager.GenerateReport(sourceParameters, null);
                        DumpDataToDatabase(dtReport, domainId, reportID, reportCode, userGuid, userPrincipal);
                        // The success path and the catch below set the same IS_SYNC_COMPLETED
                        // flag. The flag therefore means the domain was attempted, and a failure
                        // is recorded only in the log.
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, userPrincipal);
                    }
                    catch (Exception ex)
                    {
                        LogError.Publish(ex);
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, userPrincipal);
                    }
                }

                // Reached whenever the domain loop finishes, even if every domain failed. Any
                // non-blank status sets REPORT_STATUS to 'Y'.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal, "Y");
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the method returns an empty string either way, so
                // the return value cannot tell success from failure.
                LogError.Publish(ex);
            }
            finally
            {
                // Clears the shared manager field and disposes the loaded DataSet on every path.
                objReportByServiceManager = null;
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
            }
            return retValue;
        }

        /// <summary>
        /// Replaces the report's stored rows of the domain with the table's rows, stamped with the
        /// report, the domain and the user. The table is disposed.
        /// </summary>
        public string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal)
        {
            string result = string.Empty;
            DataSet dataSet = null;
            try
            {
                objMaster = new MasterFacade();
                // The stamp columns are added to the generated table itself. If the generator
                // already produced a column with one of these names, the add throws
                // DuplicateNameException before anything is deleted.
                dtReport.Columns.Add(reportTable + "_ID", typeof(int)).AutoIncrement = true;
                dtReport.Columns.Add("REPORT_ID", typeof(int));
                dtReport.Columns.Add("REPORT_CODE");
                dtReport.Columns.Add("DOMAIN_ID", typeof(int));
                dtReport.Columns.Add("CREATED_BY");
                dtReport.Columns.Add("CREATED_DATE", typeof(DateTime));
                dtReport.Columns.Add("LAST_UPDT_BY");
                dtReport.Columns.Add("LAST_UPDT_DATE", typeof(DateTime));
                // The facade's Create is told reportTable as the table name, and the DataTable now
                // carries the same name.
                dtReport.TableName = reportTable;
                // Every row gets the same report, code, domain and user. DateTime.Now is read per
                // cell, so the timestamps can differ slightly from row to row.
                foreach (DataRow row in dtReport.Rows)
                {
                    row["REPORT_ID"] = reportId;
                    row["REPORT_CODE"] = reportCode;
                    row["DOMAIN_ID"] = domainId;
                    row["CREATED_BY"] = userGuid;
                    row["CREATED_DATE"] = DateTime.Now;
                    row["LAST_UPDT_BY"] = userGuid;
                    row["LAST_UPDT_DATE"] = DateTime.Now;
                }

                // The domain's old rows for this report and code are deleted before the insert, so
                // a rerun replaces them. A generated table with no rows still clears them.
                DBAccess.ExecuteNonQuery("DELETE FROM " + reportTable + " WHERE REPORT_ID=@REPORT_ID AND REPORT_CODE=@REPORT_CODE AND DOMAIN_ID=@DOMAIN_ID",
                    new DBParameter("REPORT_ID", reportId), new DBParameter("REPORT_CODE", reportCode), new DBParameter("DOMAIN_ID", domainId));
                dataSet = new DataSet();
                // Tables.Add throws ArgumentException when the table already belongs to another
                // DataSet, so the generator must return a free-standing table.
                dataSet.Tables.Add(dtReport);
                result = objMaster.Create(dataSet, reportTable, "TABLE_GENERAL", iPrincipal);
            }
            finally
            {
                objMaster = null;
                dtReport.Dispose();
                if (dataSet != null)
                {
                    dataSet.Dispose();
                }
            }
            return result;
        }

        /// <summary>
        /// Writes the run status to the REPORTS_FROM_SERVICE rows of the report id: claimed
        /// (IS_SCHEDULED 'N'), and done (REPORT_STATUS 'Y') when reportStatus is given. Errors are
        /// logged, not thrown.
        /// </summary>
        public string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal, string reportStatus = null)
        {
            string result = string.Empty;
            try
            {
                objMaster = new MasterFacade();
                // Loads every REPORTS_FROM_SERVICE row with this report id, and all of them are
                // updated.
                DataSet dsService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", "REPORT_ID='" + reportId + "'"), "REPORTS_FROM_SERVICE");
                // The key is set on REPORTS_FROM_SERVICE_ID before the rows are changed and handed
                // to Update.
                dsService.Tables["REPORTS_FROM_SERVICE"].PrimaryKey = new DataColumn[] { dsService.Tables["REPORTS_FROM_SERVICE"].Columns["REPORTS_FROM_SERVICE_ID"] };
                foreach (DataRow serviceRow in dsService.Tables["REPORTS_FROM_SERVICE"].Rows)
                {
                    // Both the claim call and the completion call write IS_SCHEDULED 'N' and the
                    // message.
                    serviceRow["IS_SCHEDULED"] = "N";
                    serviceRow["STATUS_MESSAGE"] = statusMessage;
                    // Only blankness is tested and the value itself is never stored: "N" sets
                    // REPORT_STATUS to 'Y' just as "Y" does.
                    if (!string.IsNullOrWhiteSpace(reportStatus))
                    {
                        serviceRow["REPORT_STATUS"] = "Y";
                    }
                    serviceRow["LAST_UPDT_BY"] = userGuid;
                    serviceRow["LAST_UPDT_DATE"] = DateTime.Now;
                }
                // On an exception the error is logged, and the empty result is returned.
                result = objMaster.Update(dsService, "REPORTS_FROM_SERVICE", "TABLE_GENERAL", iPrincipal);
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                objMaster = null;
            }
            return result;
        }

        /// <summary>
        /// Sets IS_SYNC_COMPLETED to 'Y' for the given domains among the report's saved domains.
        /// Errors are logged, not thrown.
        /// </summary>
        public string UpdateDomainReportStatusInDatabase(string userGuid, List<int> domainIds, string ReportCode, int reportId, IPrincipal iPrincipal)
        {
            string result = string.Empty;
            try
            {
                objMaster = new MasterFacade();
                // Loads the saved-domain rows for this report id and code.
                DataSet dsRptService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID"), "RPT_SERVICE_SAVED_DOMAINS", new DBParameter("REPORT_ID", reportId), new DBParameter("REPORT_CODE", ReportCode));
                dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].PrimaryKey = new DataColumn[] { dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Columns["RPT_SERVICE_SAVED_DOMAIN_ID"] };
                foreach (DataRow dr in dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
                {
                    // Domains not in the list keep their flag. A DOMAIN_ID holding DBNull makes
                    // Convert.ToInt32 throw, so the whole update is logged and skipped.
                    if (domainIds.Contains(Convert.ToInt32(dr["DOMAIN_ID"])))
                    {
                        dr["IS_SYNC_COMPLETED"] = "Y";
                    }
                }
                result = objMaster.Update(dsRptService, "RPT_SERVICE_SAVED_DOMAINS", "TABLE_GENERAL", iPrincipal);
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                objMaster = null;
            }
            return result;
        }
    }
}
