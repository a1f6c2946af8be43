/*
 * Runs one scheduled report through ReportBaseManager one domain at a time and stores each
 * domain's rows in LISTOF_APPLICATIONS_PATCHES_REPORT. GenerateReoprt loads the service settings
 * for the report code and marks the REPORTS_FROM_SERVICE row. Then, for each scheduled domain, it
 * generates a table from all the report's stored attributes, passes it to DumpDataToDatabase and
 * flags the domain in RPT_SERVICE_SAVED_DOMAINS, and at the end it sets REPORT_STATUS to Y.
 * DumpDataToDatabase uses the iUser field set by GenerateReoprt, so it must run after it. Each
 * method builds its own MasterFacade in objMaster and sets it to null when done.
 */
using System;
using System.Data;
using System.Collections.Generic;
using SoldeVik.QueryHelper;
using DalsaTra.Persistance;
using SoldeVik.Logger;
using SoldeVik.BFL;
using BEL.Services.ReportsWithService;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.Utils;
using System.Security.Principal;
using MireVo.Reports.ReportBase;
using DalsaTra.ActiveDirectory;
using MireVo.Reports.ReportBase.Entities;
using DalsaTra.Entities;

namespace BEL.Services.ReportsProcessors
{
    public class ListofApplicationsProcessor : IReportProcessor
    {
        /// <summary>
        /// Table names passed to DBAccess.GetDataSet for the settings query. REPORTS_FROM_SERVICE
        /// is then read by name, and the DataSet goes to ReportsByServiceManager.
        /// </summary>
        private string[] serviceTables = new string[] {"REPORTS_FROM_SERVICE",
                                                        "RPT_SERVICE_SAVED_DOMAINS",
                                                        "RPT_SERVICE_SAVED_FILTER_PARAMS"};
        /// <summary>
        /// Set by GenerateReoprt. DumpDataToDatabase passes it to SearchManager, so that method
        /// must be called after GenerateReoprt on this instance.
        /// </summary>
        IUser iUser;
        MasterFacade objMaster;
        ReportsByServiceManager objReportByServiceManager;

        /// <summary>
        /// Always returns an empty string, since retValue is never assigned. Per-domain errors are
        /// logged and the domain is still flagged. Any other error is logged and skips the final
        /// REPORT_STATUS update.
        /// </summary>
        public string GenerateReoprt(int reportID, string reportCode)
        {

            string retValue = string.Empty;
            string userGuid = string.Empty;
            DataSet ds = null;
            List<int> scheduledDomainIds = null;
            List<string> scheduleOUParameterValues = null;
            List<string> filterParameters = null;
            Dictionary<string, string> attributesSearchProperties = null;
            Dictionary<string, KeyValuePair<string, string>> additionalAttributes = null;

            try
            {
                // ReportParameters and SearchManager receive this user built in code. The
                // scheduling user's GUID read below goes only into audit columns and the
                // principal.
                iUser = new DalsaTra.Entities.User();
                iUser.UserName = "admin";
                iUser.IsSuperAdmin = true;
                iUser.ImpersonationEnabled = true;
                iUser.UserGuid = "1";
                ds = new DataSet();
                objReportByServiceManager = new ReportsByServiceManager();
                scheduledDomainIds = new List<int>();

                DBParameter pReportCode = new DBParameter("REPORT_CODE", reportCode);
                ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTSERVICE_DTLS_BY_REPORTCODE"), this.serviceTables, pReportCode);

                // Only the first REPORTS_FROM_SERVICE row is read. With no rows, Rows[0] throws
                // and the outer catch logs it.
                userGuid = ds.Tables["REPORTS_FROM_SERVICE"].Rows[0]["USER_GUID"].ToString();
                IIdentity identity = new GenericIdentity(userGuid);
                GenericPrincipal userPrincipal = new GenericPrincipal(identity, null);

                // Start-of-run update: IS_SCHEDULED becomes N and STATUS_MESSAGE is cleared.
                // REPORT_STATUS is not touched yet.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal);
                scheduledDomainIds = objReportByServiceManager.GetScheduledDomainForServiceReport(ds);

                // Each domain has its own try, so one domain's failure does not stop the rest.
                foreach (int domainId in scheduledDomainIds)
                {
                    DataTable dtReport=null;
                    try
                    {
                        scheduleOUParameterValues = new List<string>();
                        filterParameters = new List<string>();
                        // All stored attributes are requested as they are. additionalAttributes
                        // stays empty, so the mapper gets no extra property pairs.
                        attributesSearchProperties = objReportByServiceManager.GetAllAttributesForServiceReport(reportID);
                        additionalAttributes = new Dictionary<string, KeyValuePair<string, string>>();
                        dtReport = new DataTable();
                      
                        filterParameters = objReportByServiceManager.GetScheduleConfigParameterValuesForServiceReport(ds);
                        // Always true because the list was just created empty, so OUs is null and
                        // no OU restriction applies.
                        if (scheduleOUParameterValues.Count == 0)
                        {
                            scheduleOUParameterValues = null;

                        }
                        IResultMapper resultMapper = new DalsaTra.ActiveDirectory.Utils.ResultTableMapper();
                        ((ResultTableMapper)resultMapper).AdditionalProperties = additionalAttributes;
                        // Domains holds only the current domain, so each generated table covers
                        // one domain.
                        ReportParameters sourceParameters = new ReportParameters
                        {
                            Domains = new List<int>() { domainId },
                            OUs = scheduleOUParameterValues,
                            PageCode = reportCode,
                            FilterParameters = filterParameters,
                            IUser = iUser,
                            ReportType = objReportByServiceManager.GetReportType(reportCode),
                            ReportAttributes = attributesSearchProperties
                        };
                        dtReport = ReportBaseManager.GenerateReport(sourceParameters, resultMapper);
                        // DumpDataToDatabase disposes dtReport and rethrows on failure into the
                        // catch below.
                        DumpDataToDatabase(dtReport, domainId, reportID, reportCode, userGuid, userPrincipal);
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, userPrincipal);
                    }
                    catch (Exception ex)
                    {
                        LogError.Publish(ex);

                        // The domain is flagged even on failure, so IS_SYNC_COMPLETED set to Y
                        // means the domain was processed, not that its rows were stored.
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, userPrincipal);
                    }
                    finally
                    {
                        if (dtReport != null)
                        {
                            dtReport.Dispose();
                            dtReport = null;
                        }
                        scheduleOUParameterValues = null;
                        filterParameters = null;
                        attributesSearchProperties = null;
                        additionalAttributes = null;
                    }
                }

                // The non-blank "Y" makes the method write Y to REPORT_STATUS.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal, "Y");
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                objReportByServiceManager = null;
                if (ds != null)
                {
                    ds.Dispose();
                    ds = null;
                }
                scheduledDomainIds = null;
                scheduleOUParameterValues = null;
                filterParameters = null;
                attributesSearchProperties = null;
                additionalAttributes = null;
                // Collects, waits for finalizers, then collects again so objects freed by
                // finalizers are also reclaimed. This runs on every exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return  retValue;

        }

        /// <summary>
        /// Adds ID, domain, container and audit columns to one domain's report table. It then
        /// deletes that domain's stored rows from LISTOF_APPLICATIONS_PATCHES_REPORT and inserts
        /// the new ones through MasterFacade.Create, returning its result. dtReport is disposed on
        /// every exit, so callers must not reuse it, and errors are rethrown.
        /// </summary>
        public string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal)
        {
            string result = string.Empty;
                string domainids = string.Empty;
                List<int> domainIdsToDelete = null;
                DalsaTra.ActiveDirectory.Managers.SearchManager objSearch = null;
                Dictionary<string, string> dicOUDisplayNameGuid = null;
                DataSet dataSet = null;

                try
                {
                    objMaster = new MasterFacade();

                    domainIdsToDelete = new List<int>();
                    dicOUDisplayNameGuid = new Dictionary<string, string>();

                    //POPULATE REQUIRED COLUMNS
                    if (!dtReport.Columns.Contains("LST_APP_PATCH_RPT_ID"))
                    {
                        // Typed int because it becomes the auto-increment column and the primary
                        // key.
                        dtReport.Columns.Add("LST_APP_PATCH_RPT_ID",typeof(int));
                    }
                    if (!dtReport.Columns.Contains("DOMAIN_ID"))
                    {
                        // Added as int, so DOMAIN_ID holds a number here unless the incoming table
                        // already had the column.
                        dtReport.Columns.Add("DOMAIN_ID", typeof(int));
                    }
                    if (!dtReport.Columns.Contains("CONTAINERGUID"))
                    {
                        dtReport.Columns.Add("CONTAINERGUID");
                    }
                    if (!dtReport.Columns.Contains("CREATED_BY"))
                    {
                        dtReport.Columns.Add("CREATED_BY");
                    }
                    if (!dtReport.Columns.Contains("CREATED_DATE"))
                    {
                        dtReport.Columns.Add("CREATED_DATE", typeof(DateTime));
                    }
                    if (!dtReport.Columns.Contains("LAST_UPDT_BY"))
                    {
                        dtReport.Columns.Add("LAST_UPDT_BY");
                    }
                    if (!dtReport.Columns.Contains("LAST_UPDT_DATE"))
                    {
                        dtReport.Columns.Add("LAST_UPDT_DATE", typeof(DateTime));
                    }

                    // The name matches the table named in the DELETE and in the Create call.
                    dtReport.TableName = "LISTOF_APPLICATIONS_PATCHES_REPORT";
                    dtReport.Columns["LST_APP_PATCH_RPT_ID"].AutoIncrement = true;

                    // The list is new here, so it only ever holds domainId.
                    if (!domainIdsToDelete.Contains(domainId))
                    {
                        domainIdsToDelete.Add(domainId);
                    }
                    objSearch = new SearchManager(domainId, iUser);
                    // Keyed by text matched against each row's OUNAME. Rows whose OUNAME is not a
                    // key keep CONTAINERGUID empty.
                    dicOUDisplayNameGuid = objSearch.GetAllOUContainerGuidAndDistingName();
                    // IDs restart at 1 on each call, so three rows get 1, 2 and 3.
                    int cntID = 1;
                    foreach (DataRow row in dtReport.Rows)
                    {
                        // Row errors, such as a missing OUNAME column, are swallowed. That row
                        // keeps the values set before the failure and skips the row-state step.
                        try
                        {
                            row["LST_APP_PATCH_RPT_ID"] = cntID++;
                            row["DOMAIN_ID"] = domainId;
                            if (dicOUDisplayNameGuid.ContainsKey(row["OUNAME"].ToString()))
                            {
                                row["CONTAINERGUID"] = dicOUDisplayNameGuid[row["OUNAME"].ToString()];
                            }
                            row["CREATED_BY"] = userGuid;
                            row["CREATED_DATE"] = DateTime.Now;
                            row["LAST_UPDT_BY"] = userGuid;
                            row["LAST_UPDT_DATE"] = DateTime.Now;
                            // SetAdded needs an unchanged row, so AcceptChanges comes first. Every
                            // row then reaches Create in the Added state.
                            row.AcceptChanges();
                            row.SetAdded();
                        }
                        catch { }
                    }
                    // Set after the loop, once each row that got that far has a distinct ID.
                    dtReport.PrimaryKey = new DataColumn[] { dtReport.Columns["LST_APP_PATCH_RPT_ID"] };

                    foreach (int id in domainIdsToDelete)
                    {
                        // With one domain, for example 7, this builds "7,", and the Substring
                        // below trims it to "7". The list is never empty.
                        domainids = domainids + id.ToString() + ",";
                    }
                    domainids = domainids.Substring(0, domainids.Length - 1);

                    try
                    {
                        // Deletes every stored row of the domain with an ID above zero, with no
                        // report ID or report code condition. A failed delete is swallowed and the
                        // insert still runs.
                        DBAccess.ExecuteNonQuery("DELETE FROM LISTOF_APPLICATIONS_PATCHES_REPORT WHERE LST_APP_PATCH_RPT_ID > 0 AND DOMAIN_ID IN (" + domainids + ")");
                    }
                    catch { }
                    dataSet = new DataSet();
                    dataSet.Tables.Add(dtReport);

                    result = objMaster.Create(dataSet, "LISTOF_APPLICATIONS_PATCHES_REPORT", "TABLE_GENERAL", iPrincipal);
                }
                catch (Exception )
                {
                    // Rethrows with the stack trace kept; the finally block still cleans up.
                    throw;
                }
                finally
                {
                    objMaster = null;
                    objSearch = null;
                    if (dtReport != null)
                        dtReport.Dispose();
                    domainIdsToDelete = null;
                    dicOUDisplayNameGuid = null;
                    if (dataSet != null)
                    {
                        dataSet.Dispose();
                        dataSet = null;
                    }

                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    GC.Collect();
                }


                return result;
        }

        /// <summary>
        /// Rewrites every REPORTS_FROM_SERVICE row for reportId. If no row exists, nothing changes
        /// and an empty string comes back. Errors are logged and not thrown.
        /// </summary>
        public string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal, string reportStatus = null)
        {
            string result = string.Empty;
            DataSet dsService = null;

            try
            {
                objMaster = new MasterFacade();
                dsService = new DataSet();
                // The filter uses reportId alone, so ReportCode is not part of the lookup.
                dsService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", "REPORT_ID='" + reportId + "'"), "REPORTS_FROM_SERVICE");
                if (dsService.Tables["REPORTS_FROM_SERVICE"].Rows.Count > 0)
                {

                    dsService.Tables["REPORTS_FROM_SERVICE"].PrimaryKey = new DataColumn[] { dsService.Tables["REPORTS_FROM_SERVICE"].Columns["REPORTS_FROM_SERVICE_ID"] };
                    foreach (DataRow serviceRow in dsService.Tables["REPORTS_FROM_SERVICE"].Rows)
                    {
                        serviceRow["REPORT_ID"] = reportId;
                        serviceRow["REPORT_CODE"] = ReportCode;
                        serviceRow["IS_SCHEDULED"] = "N";
                        serviceRow["STATUS_MESSAGE"] = statusMessage;

                        // Any non-blank reportStatus writes Y whatever its text; for example, "N"
                        // still stores Y, while null leaves the column unchanged.
                        if (!string.IsNullOrWhiteSpace(reportStatus))
                        {
                            serviceRow["REPORT_STATUS"] = "Y";
                        }

                        serviceRow["LAST_UPDT_BY"] = userGuid;
                        serviceRow["LAST_UPDT_DATE"] = DateTime.Now;
                    }

                    result = objMaster.Update(dsService, "REPORTS_FROM_SERVICE", "TABLE_GENERAL", iPrincipal);
                }
            }
            catch (Exception ex)
            {
               LogError.Publish(ex);
            }
            finally
            {
                objMaster = null;
                if (dsService != null)
                {
                    dsService.Dispose();
                    dsService = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return result;
        }

        /// <summary>
        /// Loads the RPT_SERVICE_SAVED_DOMAINS rows for reportId and ReportCode, sets
        /// IS_SYNC_COMPLETED to Y on those whose DOMAIN_ID is in domainIds, and saves the whole
        /// table through MasterFacade.Update. Other rows stay as they are. Errors are logged and an
        /// empty string is returned.
        /// </summary>
        public string UpdateDomainReportStatusInDatabase(string userGuid, List<int> domainIds, string ReportCode, int reportId, IPrincipal iPrincipal)
        {
            string result = string.Empty;
            DataSet dsRptService = null;

            try
            {
                objMaster = new MasterFacade();
                dsRptService = new DataSet();
                DBParameter pReportId = new DBParameter("REPORT_ID", reportId);
                DBParameter pReportCode = new DBParameter("REPORT_CODE", ReportCode);

                dsRptService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID"), "RPT_SERVICE_SAVED_DOMAINS", new DBParameter[] { pReportId, pReportCode });
                if (dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows.Count > 0)
                {
                    dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].PrimaryKey = new DataColumn[] { dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Columns["RPT_SERVICE_SAVED_DOMAIN_ID"] };
                    foreach (DataRow dr in dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
                    {
                        // DOMAIN_ID is converted through its text. A null or non-numeric value
                        // makes Convert.ToInt32 throw, which is logged and leaves the table
                        // unsaved.
                        if (domainIds.Contains(Convert.ToInt32(dr["DOMAIN_ID"].ToString())))
                        {
                            dr["IS_SYNC_COMPLETED"] = "Y";
                        }
                    }

                    result = objMaster.Update(dsRptService, "RPT_SERVICE_SAVED_DOMAINS", "TABLE_GENERAL", iPrincipal);
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                objMaster = null;
                if (dsRptService != null)
                {
                    dsRptService.Dispose();
                    dsRptService = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return result;
        }
    }
}
