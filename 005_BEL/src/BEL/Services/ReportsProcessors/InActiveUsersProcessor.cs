/*
 * Runs one scheduled report through ReportBaseManager one domain at a time and stores each
 * domain's rows in USER_LOGON_REPORTS. GenerateReoprt loads the service settings for the report
 * code and marks the REPORTS_FROM_SERVICE row. Then, for each scheduled domain, it generates a
 * table, passes it to DumpDataToDatabase and flags the domain in RPT_SERVICE_SAVED_DOMAINS, and at
 * the end it sets REPORT_STATUS to Y. DumpDataToDatabase needs the iUser field that GenerateReoprt
 * sets, so it must run after it. The two status methods log errors instead of throwing them.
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
using DalsaTra.Entities;
using MireVo.Reports.ReportBase.Entities;

namespace BEL.Services.ReportsProcessors
{
    public class InActiveUsersProcessor : IReportProcessor
    {
        /// <summary>
        /// Table names passed to DBAccess.GetDataSet for the settings query. REPORTS_FROM_SERVICE
        /// is then read by name, and the whole DataSet goes to ReportsByServiceManager for domains
        /// and filters.
        /// </summary>
        private string[] lstInActiveTables = new string[] {"REPORTS_FROM_SERVICE",
                                                        "RPT_SERVICE_SAVED_DOMAINS",
                                                        "RPT_SERVICE_SAVED_FILTER_PARAMS"};
        /// <summary>
        /// Set by GenerateReoprt and read by DumpDataToDatabase for its SearchManager, so that
        /// method depends on GenerateReoprt having run first on this instance.
        /// </summary>
        IUser iUser;
        /// <summary>
        /// Each method that uses it creates a new MasterFacade and sets it back to null in its
        /// finally block, so it carries nothing between calls.
        /// </summary>
        MasterFacade objMaster;
        ReportsByServiceManager objReportByServiceManager;

        /// <summary>
        /// Returns retValue, which nothing assigns, so the result is always an empty string. An
        /// exception outside the per-domain try, such as a failed settings query, is logged and
        /// ends the run before the final status update.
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
                // ReportParameters and the SearchManager receive this user built in code, with
                // super-admin and impersonation flags set. The scheduling user's GUID read below
                // serves only the audit columns and the principal.
                iUser = new DalsaTra.Entities.User();
                iUser.UserName = "admin";
                iUser.IsSuperAdmin = true;
                iUser.ImpersonationEnabled = true;
                iUser.UserGuid = "1";
                ds = new DataSet();
                objReportByServiceManager = new ReportsByServiceManager();
                scheduledDomainIds = new List<int>();

                DBParameter pReportCode = new DBParameter("REPORT_CODE", reportCode);
                ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTSERVICE_DTLS_BY_REPORTCODE"), this.lstInActiveTables, pReportCode);

                // Only the first REPORTS_FROM_SERVICE row is read. With no rows, Rows[0] throws,
                // the outer catch logs it and no status is written.
                userGuid = ds.Tables["REPORTS_FROM_SERVICE"].Rows[0]["USER_GUID"].ToString();
                IIdentity identity = new GenericIdentity(userGuid);
                // Carries the scheduling user's GUID as its name and no roles. Every MasterFacade
                // Create and Update call in this class receives it.
                GenericPrincipal userPrincipal = new GenericPrincipal(identity, null);

                // The start-of-run update sets IS_SCHEDULED to N and clears STATUS_MESSAGE.
                // reportStatus stays null here, so REPORT_STATUS is not touched.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal);
                scheduledDomainIds = objReportByServiceManager.GetScheduledDomainForServiceReport(ds);

                // Each domain has its own try, so one domain's failure is logged and the loop
                // continues with the next.
                foreach (int domainId in scheduledDomainIds)
                {
                    DataTable dtReport=null;
                    try
                    {
                        // scheduleOUParameterValues is never filled, so the check below always
                        // turns it into null and no OU restriction is passed.
                        scheduleOUParameterValues = new List<string>();
                        filterParameters = new List<string>();
                        attributesSearchProperties = new Dictionary<string, string>();
                        additionalAttributes = new Dictionary<string, KeyValuePair<string, string>>();
                        dtReport = new DataTable();

                        filterParameters = objReportByServiceManager.GetScheduleConfigParameterValuesForServiceReport(ds);
                        attributesSearchProperties = objReportByServiceManager.GetAllAttributesForServiceReport(reportID);
                        // ouname and expirationtime are removed from the requested attributes and
                        // instead given to the mapper through additionalAttributes, paired with
                        // distinguishedname and pwdlastset.
                        if(attributesSearchProperties.ContainsKey("ouname"))
                        {
                            attributesSearchProperties.Remove("ouname");
                        }
                        if (attributesSearchProperties.ContainsKey("expirationtime"))
                        {
                            attributesSearchProperties.Remove("expirationtime");
                        }
                        additionalAttributes.Add("ouname", new KeyValuePair<string, string>("distinguishedname", "ouname"));
                        additionalAttributes.Add("expirationtime", new KeyValuePair<string, string>("pwdlastset", "expirationtime"));

                        if (scheduleOUParameterValues.Count == 0)
                        {
                            scheduleOUParameterValues = null;

                        }
                        IResultMapper resultMapper = new DalsaTra.ActiveDirectory.Utils.ResultTableMapper();
                        ((ResultTableMapper)resultMapper).AdditionalProperties = additionalAttributes;
                        // Domains holds only the current domain, so each GenerateReport call
                        // yields one domain's rows.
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
                        // DumpDataToDatabase disposes dtReport itself and rethrows on failure,
                        // which sends control to the catch below.
                        DumpDataToDatabase(dtReport, domainId, reportID, reportCode, userGuid, userPrincipal);
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, userPrincipal);
                    }
                    catch (Exception ex)
                    {
                        LogError.Publish(ex);

                        // The domain is flagged even after a failure, so IS_SYNC_COMPLETED set to
                        // Y means the domain was processed, not that its rows were stored.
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

                // End-of-run update: any non-blank reportStatus makes the method write Y to
                // REPORT_STATUS.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", userPrincipal,"Y");
                identity = null;
                userPrincipal = null;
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
                // Collects, waits for finalizers, then collects again so that objects freed by
                // finalizers are reclaimed too. This runs on every exit.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return retValue;


        }

        /// <summary>
        /// Turns one domain's report table into USER_LOGON_REPORTS rows. It deletes the stored rows
        /// with the same report ID, report code and domain, then inserts the new ones through
        /// MasterFacade.Create and returns its result. dtReport is disposed on every exit, so
        /// callers must not reuse it, and errors are rethrown after cleanup.
        /// </summary>
        public string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal)
        {

            string result = string.Empty;
            string domainids = string.Empty;
            List<int> domainIdsToDelete = null;
            SearchManager objSearch = null;
            Dictionary<string, string> dicOUDisplayNameGuid = null;
            DataSet dataSet = null;

            try
            {
                objMaster = new MasterFacade();

                domainIdsToDelete = new List<int>();
                dicOUDisplayNameGuid = new Dictionary<string, string>();

                //POPULATE REQUIRED COLUMNS
                if (!dtReport.Columns.Contains("REPORT_ID"))
                {
                    // Columns added without a type hold strings, so REPORT_ID and DOMAIN_ID
                    // receive their values as text.
                    dtReport.Columns.Add("REPORT_ID");
                }
                if (!dtReport.Columns.Contains("REPORT_CODE"))
                {
                    dtReport.Columns.Add("REPORT_CODE");
                }
                if (!dtReport.Columns.Contains("NO_OF_DAYS_LOGIN"))
                {
                    dtReport.Columns.Add("NO_OF_DAYS_LOGIN");
                }
                if (!dtReport.Columns.Contains("LASTLOGONTIMESTAMP"))
                {
                    dtReport.Columns.Add("LASTLOGONTIMESTAMP");
                }
                if (!dtReport.Columns.Contains("USER_LOGON_REPORTS_ID"))
                {
                    // Typed int because it becomes the auto-increment column and the primary key
                    // below.
                    dtReport.Columns.Add("USER_LOGON_REPORTS_ID",typeof(int));
                }
                if (dtReport.Columns.Contains("Domain Name"))
                {
                    dtReport.Columns["Domain Name"].ColumnName = "DOMAIN_NAME";
                }
                if (!dtReport.Columns.Contains("DOMAIN_ID"))
                {
                    dtReport.Columns.Add("DOMAIN_ID");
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

                dtReport.TableName = "USER_LOGON_REPORTS";
                dtReport.Columns["USER_LOGON_REPORTS_ID"].AutoIncrement = true;
                if (!domainIdsToDelete.Contains(domainId))
                {
                    domainIdsToDelete.Add(domainId);
                }
                objSearch = new SearchManager(domainId,iUser);
                // Keyed by text matched against each row's OUNAME. Rows whose OUNAME is not a key
                // keep CONTAINERGUID empty.
                dicOUDisplayNameGuid = objSearch.GetAllOUContainerGuidAndDistingName();
                // IDs restart at 1 on every call, so a table of three rows gets 1, 2 and 3.
                int cntID = 1;
                foreach (DataRow row in dtReport.Rows)
                {
                    // An error on a row, for example a table without an OUNAME column, is
                    // swallowed. That row keeps only the values set before the failure and skips
                    // the row-state step at the end.
                    try
                    {
                        row["REPORT_ID"] = reportId;
                        row["REPORT_CODE"] = reportCode;
                        row["USER_LOGON_REPORTS_ID"] = cntID++;
                        row["DOMAIN_ID"] = domainId;
                        if (dicOUDisplayNameGuid.ContainsKey(row["OUNAME"].ToString()))
                        {
                            row["CONTAINERGUID"] = dicOUDisplayNameGuid[row["OUNAME"].ToString()];
                        }
                        // Column lookups fall back to a case-insensitive match, so OBJECTCLASS and
                        // objectClass name the same column.
                        if (dtReport.Columns.Contains("OBJECTCLASS"))
                        {
                            string[] array;
                            // Only a value containing objectClassSeprator is split, and it is
                            // split on MultiValueSeparator. The last element replaces the whole
                            // value, so a value split into three parts keeps only the third.
                            if (row["objectClass"] != null && row["objectClass"].ToString() != ""
                                && row["objectClass"].ToString().Contains(ReportsByServiceManager.objectClassSeprator))
                            { 
                                array = row["objectClass"].ToString().Split(ReportsByServiceManager.MultiValueSeparator);
                                row["OBJECTCLASS"] = array[array.Length - 1];
                                array = null;
                            }
                        }

                        row["CREATED_BY"] = userGuid;
                        row["CREATED_DATE"] = DateTime.Now;
                        row["LAST_UPDT_BY"] = userGuid;
                        row["LAST_UPDT_DATE"] = DateTime.Now;
                        // SetAdded works only on an unchanged row, so AcceptChanges comes first.
                        // Every row then reaches Create in the Added state, whatever its earlier
                        // state was.
                        row.AcceptChanges();
                        row.SetAdded();
                    }
                    catch { }
                }
                // Set after the loop because it needs a distinct, non-null ID in each row, which
                // the counter gives every row that reached that assignment.
                dtReport.PrimaryKey = new DataColumn[] { dtReport.Columns["USER_LOGON_REPORTS_ID"] };

                foreach (int id in domainIdsToDelete)
                {
                    // Builds a comma list; for example, domain 7 gives "7,", and the Substring
                    // below drops the last comma to leave "7". The list is never empty, so
                    // Substring gets a valid length.
                    domainids = domainids + id.ToString() + ",";
                }
                domainids = domainids.Substring(0, domainids.Length - 1);

                try
                {
                    // Single quotes in the report code are doubled, the SQL form of a quote inside
                    // a string literal. reportId is an int.
                    string safeReportCode = reportCode == null ? null : reportCode.Replace("'", "''");
                    // A failed delete is swallowed and the insert below still runs.
                    DBAccess.ExecuteNonQuery("DELETE FROM USER_LOGON_REPORTS WHERE REPORT_ID='" + reportId + "' AND REPORT_CODE='" + safeReportCode + "' AND DOMAIN_ID IN (" + domainids + ")");
                }
                catch { }
                dataSet = new DataSet();
                dataSet.Tables.Add(dtReport);

                result = objMaster.Create(dataSet, "USER_LOGON_REPORTS", "TABLE_GENERAL", iPrincipal);
                domainids = null;
            }
            catch (Exception)
            {
               
                // The finally block repeats this cleanup after the rethrow, so on failure it runs
                // twice.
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
        /// Loads the REPORTS_FROM_SERVICE rows for reportId, rewrites the code, schedule flag,
        /// message and audit columns on each, and saves them with MasterFacade.Update, returning
        /// its result. With no row, nothing is saved and an empty string is returned. Errors are
        /// logged, not thrown.
        /// </summary>
        public string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal,string reportStatus=null)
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
        /// table with MasterFacade.Update. Other rows are left as they are, nothing is saved when
        /// there are no rows, and errors are logged.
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

                dsRptService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID"), "RPT_SERVICE_SAVED_DOMAINS", new DBParameter[]{ pReportId, pReportCode });
                if (dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows.Count > 0)
                {
                    dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].PrimaryKey = new DataColumn[] { dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Columns["RPT_SERVICE_SAVED_DOMAIN_ID"] };
                    foreach(DataRow dr in dsRptService.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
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
