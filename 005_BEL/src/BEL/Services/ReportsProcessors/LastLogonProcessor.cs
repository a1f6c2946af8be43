/*
 * Runs a scheduled last-logon report without a signed-in user and stores its rows per domain.
 * GenerateReoprt loads the service report's details by report code and resets the report's status
 * row. For each scheduled domain it generates a result table through ReportBaseManager, hands it
 * to DumpDataToDatabase, and flags that domain's sync as completed. DumpDataToDatabase fills
 * bookkeeping columns, deletes earlier rows for the same report and domain, then inserts the table
 * through MasterFacade. The iUser field is set only by GenerateReoprt and read by
 * DumpDataToDatabase, so the dump relies on the generator running first; each of the three writing
 * methods creates its own MasterFacade in objMaster and clears it afterwards.
 */
#region "Imports"

using System;
using System.Collections.Generic;
using System.Linq;
using DalsaTra.Entities;
using System.DirectoryServices;
using BEL.Services.ReportsWithService;
using System.Data;
using MireVo.Reports.ReportBase.Entities;
using System.Security.Principal;
using SoldeVik.BFL;
using DalsaTra.ActiveDirectory.Managers;
using System.Data.Common;
using DalsaTra.Persistance;
using SoldeVik.QueryHelper;

#endregion "Imports"

namespace BEL.Services.ReportsProcessors
{
    public class LastLogonProcessor : IReportProcessor
    {

        #region "Private Variables"

        /// <summary>
        /// User handed to report generation and to SearchManager. Only GenerateReoprt assigns it,
        /// so on a fresh instance DumpDataToDatabase passes null to SearchManager.
        /// </summary>
        private DalsaTra.Entities.IUser iUser;
        private MasterFacade objMaster;
        ReportsByServiceManager objReportByServiceManager;
        /// <summary>
        /// Table names passed with the details query; GenerateReoprt later reads the
        /// REPORTS_FROM_SERVICE table by this name.
        /// </summary>
        private string[] serviceTables = new string[] { "REPORTS_FROM_SERVICE", "RPT_SERVICE_SAVED_DOMAINS", "RPT_SERVICE_SAVED_FILTER_PARAMS" };

        #endregion "Private Variables"

        #region "Public Methods"

        /// <summary>
        /// Always returns an empty string, and errors are logged rather than thrown. A failure
        /// inside one domain is caught per domain, so the remaining domains still run. A failure
        /// before the loop, such as no details row, skips every status update.
        /// </summary>
        public string GenerateReoprt(int reportID, string reportCode)
        {
            string strResult = string.Empty;
            string userGuid = string.Empty;
            DataSet dsReport = null;
            List<int> lstDomainIDs = null;
            List<string> lstOUValues = null;
            List<string> lstUIValues = null;
            Dictionary<string, string> dictAttributes_REPORT = null;
            Dictionary<string, KeyValuePair<string, string>> dictAdditionalProperties = null;
            try
            {
                // Create Admin User
                iUser = new DalsaTra.Entities.User();
                // Reports are generated as a built-in super-admin. The scheduling user's GUID is
                // used only for the audit columns and the principal.
                iUser.UserName = "admin";
                iUser.IsSuperAdmin = true;
                iUser.ImpersonationEnabled = true;
                iUser.UserGuid = "1";

                dsReport = new DataSet();

                objReportByServiceManager = new ReportsByServiceManager();

                lstDomainIDs = new List<int>();

                DBParameter prm = new DBParameter("REPORT_CODE", reportCode);

                dsReport = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTSERVICE_DTLS_BY_REPORTCODE"), serviceTables, prm);

                // Throws if the report code has no details row; the outer catch logs it and
                // nothing is marked.
                userGuid = dsReport.Tables["REPORTS_FROM_SERVICE"].Rows[0]["USER_GUID"].ToString();

                IIdentity iIdentity = new GenericIdentity(userGuid);
                // A principal with no roles built from the scheduling user's GUID; it is passed to
                // every status update and to the insert.
                GenericPrincipal iPrincipal = new GenericPrincipal(iIdentity, null);

                // Marks the report row before any domain runs: IS_SCHEDULED becomes "N" and the
                // status message is cleared. No reportStatus is passed, so REPORT_STATUS is left
                // as it is.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", iPrincipal);

                lstDomainIDs = objReportByServiceManager.GetScheduledDomainForServiceReport(dsReport);


                // Each domain gets its own generation, dump and status update, so one domain's
                // rows never mix with another's.
                foreach (int domainId in lstDomainIDs)
                {
                    DataTable dtReport = null;
                    try
                    {
                        lstOUValues = new List<string>();
                        lstUIValues = new List<string>();
                        dictAttributes_REPORT = new Dictionary<string, string>();
                        dictAdditionalProperties = new Dictionary<string, KeyValuePair<string, string>>();

                        dtReport = new DataTable();

                        lstUIValues = objReportByServiceManager.GetScheduleConfigParameterValuesForServiceReport(dsReport);
                        objReportByServiceManager.GetScheduleConfigParameterUIValuesForServiceReport(dsReport);
                        // These three attributes are dropped from the requested set because they
                        // are produced below as additional properties, each derived from a raw
                        // attribute.
                        dictAttributes_REPORT = objReportByServiceManager.GetAllAttributesForServiceReport(reportID);
                        if (dictAttributes_REPORT.ContainsKey("ouname"))
                        {
                            dictAttributes_REPORT.Remove("ouname");
                        }
                        if (dictAttributes_REPORT.ContainsKey("expirationtime"))
                        {
                            dictAttributes_REPORT.Remove("expirationtime");
                        }
                        if (dictAttributes_REPORT.ContainsKey("no_of_days_login"))
                        {
                            dictAttributes_REPORT.Remove("no_of_days_login");
                        }

                        // tp bring ou name in the result frame
                        dictAdditionalProperties.Add("ouname", new KeyValuePair<string, string>("distinguishedname", "ouname"));
                        // Each entry pairs a source attribute with the output column. Password
                        // last-set feeds expirationtime, and lastlogon feeds no_of_days_login, in
                        // the same way distinguishedname feeds ouname.
                        dictAdditionalProperties.Add("expirationtime", new KeyValuePair<string, string>("pwdlastset", "expirationtime"));
                        dictAdditionalProperties.Add("no_of_days_login", new KeyValuePair<string, string>("lastlogon", "no_of_days_login"));

                        // update ou object for query formation based whether we have select all ou button in the filter or ou collection in the filter
                        // if ous are not present in the library means select all ou and ous with empty string sent to proc
                        if (lstOUValues.Count == 0)
                        { 
                            lstOUValues = null;
                        }

                        var resultMapper = new DalsaTra.ActiveDirectory.Utils.ResultTableMapper();

                        resultMapper.AdditionalProperties = dictAdditionalProperties;

                           // Only the current domain is passed, so the returned table holds rows
                           // for exactly one domain, which DumpDataToDatabase depends on.
                           var rpArgs = new ReportParameters
                    {
                        Domains = new List<int> { domainId },
                        OUs = lstOUValues,
                        PageCode = reportCode,
                        FilterParameters = lstUIValues,
                        IUser = iUser,
                        ReportType = objReportByServiceManager.GetReportType(reportCode),
                        ReportAttributes = dictAttributes_REPORT
                    };

                        DataTable dt = MireVo.Reports.ReportBase.ReportBaseManager.GenerateReport(rpArgs, resultMapper);

                        // The dump runs before the domain is flagged. The dump rethrows its
                        // errors, which sends control to the catch below.
                        DumpDataToDatabase(dt, domainId, reportID, reportCode, userGuid, iPrincipal);

                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, iPrincipal);
                    }
                    catch (Exception exp)
                    {
                        SoldeVik.Logger.LogError.Publish(exp);
                        // A failed domain is also flagged IS_SYNC_COMPLETED, so it does not stay
                        // pending. The flag therefore does not distinguish success from failure.
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainId }, reportCode, reportID, iPrincipal);
                    }
                    finally
                    {
                        if (dtReport != null)
                        {
                            dtReport.Dispose();
                            dtReport = null;
                        }
                        lstOUValues = null;
                        lstUIValues = null;
                        dictAttributes_REPORT = null;
                        dictAdditionalProperties = null;
                    }                        
                }
                // Runs only if every step above completed without throwing outside the per-domain
                // catch. Any non-blank last argument makes the update write REPORT_STATUS = "Y".
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", iPrincipal, "Y");
            }
            catch (Exception exp)
            {
                SoldeVik.Logger.LogError.Publish(exp);
            }
            finally
            {
                objReportByServiceManager = null;

                if (dsReport != null)
                {
                    dsReport.Dispose();
                    dsReport = null;
                }

                lstDomainIDs = null;
                lstOUValues = null;
                lstUIValues = null;
                dictAttributes_REPORT = null;
                dictAdditionalProperties = null;

                // Forces a full collection, waits for finalizers, then collects again so objects
                // released by finalizers are reclaimed before returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return strResult;
        }

        /// <summary>
        /// Takes over dtReport: it is disposed in finally, so the caller must not use it
        /// afterwards. Errors are rethrown to the caller, unlike the status methods. Returns the
        /// result of MasterFacade.Create.
        /// </summary>
        public string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal)
        {
            string strResult = string.Empty;
            string strDomainIds = string.Empty;
            DataSet dsReports = null;
            List<int> lstDomainIDs = null;
            SearchManager objSearchManager = null;
            Dictionary<string, string> dictContainerGuidAndNameResult = null;

            try
            {
                objMaster = new MasterFacade();

                lstDomainIDs = new List<int>();
                dictContainerGuidAndNameResult = new Dictionary<string, string>();

                // Missing columns are added so every row can be assigned below. Columns added
                // without a type hold strings.
                if (!dtReport.Columns.Contains("REPORT_ID"))
                {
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
                    // Typed as int because it becomes the primary key. Values are assigned
                    // explicitly in the row loop even though AutoIncrement is also turned on.
                    dtReport.Columns.Add("USER_LOGON_REPORTS_ID", typeof(int));
                }
                if (dtReport.Columns.Contains("Domain Name"))
                {
                    // Renames the display column from the generator to the column name used by the
                    // stored table.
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

                //added for created by and created date colums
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


                // The table name matches the table name passed to objMaster.Create.
                dtReport.TableName = "USER_LOGON_REPORTS";
                dtReport.Columns["USER_LOGON_REPORTS_ID"].AutoIncrement = true;

                // The list always holds just this domainId; it is joined below into the IN clause
                // of the delete.
                if (!lstDomainIDs.Contains(domainId))
                {
                    lstDomainIDs.Add(domainId);
                }


                objSearchManager = new SearchManager(domainId, iUser);
                // Looked up by each row's OUNAME value. Rows whose OU is not found leave
                // CONTAINERGUID unset.
                dictContainerGuidAndNameResult = objSearchManager.GetAllOUContainerGuidAndDistingName();


                // Numbers the rows 1..n within this table; for example, three rows get 1, 2 and 3.
                // The numbers restart on every call.
                int id = 1;
                String[] objectClasses;

                foreach (DataRow row in dtReport.Rows)
                {
                    try
                    {
                        row["REPORT_ID"] = reportId;
                        row["REPORT_CODE"] = reportCode;
                        row["USER_LOGON_REPORTS_ID"] = id++;
                        row["DOMAIN_ID"] = domainId;

                        if (dictContainerGuidAndNameResult.ContainsKey(row["OUNAME"].ToString()))
                        {
                            row["CONTAINERGUID"] = dictContainerGuidAndNameResult[row["OUNAME"].ToString()];
                        }

                        // DataColumnCollection lookups ignore case when the name is unique, so
                        // "OBJECTCLASS" and "objectClass" refer to the same column.
                        if (dtReport.Columns.Contains("OBJECTCLASS"))
                        {
                            // Only multi-valued objectClass text is reduced, and it keeps the last
                            // split value. For example, values top, person, user become user.
                            // Single values are left unchanged.
                            if (row["objectClass"] != null && row["objectClass"].ToString() != "" && row["objectClass"].ToString().Contains(ReportsByServiceManager.objectClassSeprator))
                            {
                                objectClasses = row["objectClass"].ToString().Split(ReportsByServiceManager.MultiValueSeparator);
                                row["OBJECTCLASS"] = objectClasses[objectClasses.Length - 1];
                            }
                        }
                        
                        row["CREATED_BY"] = userGuid;
                        // Creation and update times are taken per row, so they can differ slightly
                        // within one table.
                        row["CREATED_DATE"] = DateTime.Now;
                        row["LAST_UPDT_BY"] = userGuid;
                        row["LAST_UPDT_DATE"] = DateTime.Now;


                        // SetAdded requires the Unchanged state, so AcceptChanges runs first.
                        // Together they force each row into the Added state for the insert,
                        // whatever state the row had before.
                        row.AcceptChanges();
                        row.SetAdded();
                    }
                    catch
                    {
                        // to handle row more than 62 columns not supported to assign value
                    }
                }

                // Set after numbering, so the id++ sequence already guarantees unique keys.
                dtReport.PrimaryKey = new DataColumn[] { dtReport.Columns["USER_LOGON_REPORTS_ID"] };

                foreach (int domainID in lstDomainIDs)
                {
                    // Builds the ID list with a trailing comma; for domain 7 it builds "7,", and
                    // the Substring below trims it to "7". The list is never empty here, so the
                    // Substring is valid.
                    strDomainIds = strDomainIds + domainID.ToString() + ",";
                }
                strDomainIds = strDomainIds.Substring(0, strDomainIds.Length - 1);

                // Delete existing data
                // Get USER_LOGON_REPORTS from db and insert all the rows with row state as added
                try
                {
                    // Deletes earlier rows for this report, code and domain, so a rerun replaces
                    // the data instead of adding to it. Single quotes in reportCode are doubled.
                    // If the delete fails, the error is swallowed and the insert still runs.
                    DBAccess.ExecuteNonQuery("DELETE FROM USER_LOGON_REPORTS WHERE REPORT_ID='" + reportId + "' AND REPORT_CODE='" + (reportCode ?? string.Empty).Replace("'", "''") + "' AND DOMAIN_ID IN (" + strDomainIds + ")");
                }
                catch
                {
                }
                dsReports = new DataSet();
                // Create receives the table inside a dataset. A DataTable can belong to only one
                // DataSet, so the add throws if the table is already in one.
                dsReports.Tables.Add(dtReport);
                strResult = objMaster.Create(dsReports, "USER_LOGON_REPORTS", "TABLE_GENERAL", iPrincipal);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                objMaster = null;
                objSearchManager = null;
                if (dtReport != null)
                {
                    dtReport.Dispose();
                }
                if (dsReports != null)
                {
                    dsReports.Dispose();
                    dsReports = null;
                }
                lstDomainIDs = null;
                dictContainerGuidAndNameResult = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return strResult;
        }

        /// <summary>
        /// Writes the run status to the REPORTS_FROM_SERVICE rows for the report id. Errors are
        /// logged, not thrown.
        /// </summary>
        public string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal, string reportStatus = null)
        {
            string strResult = string.Empty;

            DataSet dsService = null;

            try
            {
                objMaster = new MasterFacade();
                dsService = new DataSet();

                // Rows are selected by REPORT_ID only, and every matching row is overwritten with
                // the given report code.
                dsService = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", @"REPORT_ID='" + reportId + "'"), "REPORTS_FROM_SERVICE");

                if (dsService.Tables["REPORTS_FROM_SERVICE"].Rows.Count > 0)
                {
                    dsService.Tables["REPORTS_FROM_SERVICE"].PrimaryKey = new DataColumn[] { dsService.Tables["REPORTS_FROM_SERVICE"].Columns["REPORTS_FROM_SERVICE_ID"] };
                    foreach (DataRow serviceRow in dsService.Tables["REPORTS_FROM_SERVICE"].Rows)
                    {
                        serviceRow["REPORT_ID"] = reportId;
                        serviceRow["REPORT_CODE"] = ReportCode;
                        serviceRow["IS_SCHEDULED"] = "N";
                        serviceRow["STATUS_MESSAGE"] = statusMessage;
                        // Any non-blank reportStatus stores "Y", not the value passed in. A null
                        // or blank reportStatus leaves REPORT_STATUS unchanged.
                        if (!(string.IsNullOrWhiteSpace(reportStatus)))
                        {
                            serviceRow["REPORT_STATUS"] = "Y";
                        }
                        serviceRow["LAST_UPDT_BY"] = userGuid;
                        serviceRow["LAST_UPDT_DATE"] = DateTime.Now;
                    }
                    // The update runs only when rows were found; otherwise the method returns an
                    // empty string.
                    strResult = objMaster.Update(dsService, "REPORTS_FROM_SERVICE", "TABLE_GENERAL", iPrincipal);
                }
            }
            catch (Exception exp)
            {
                SoldeVik.Logger.LogError.Publish(exp);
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
            return strResult;
        }

        /// <summary>
        /// Sets IS_SYNC_COMPLETED to "Y" on this report's saved-domain rows whose DOMAIN_ID is in
        /// domainIds. Rows for other domains are sent back unchanged. Errors are logged, not
        /// thrown.
        /// </summary>
        public string UpdateDomainReportStatusInDatabase(string userGuid, List<int> domainIds, string ReportCode, int reportId, IPrincipal iPrincipal)
        {
            string strResult = string.Empty;

            DataSet dsReport = null;

            try
            {
                objMaster = new MasterFacade();
                dsReport = new DataSet();

                DBParameter prm_reportid = new DBParameter("REPORT_ID", reportId);
                DBParameter prm_reportcode = new DBParameter("REPORT_CODE", ReportCode);

                // Both the report ID and the report code select the rows, unlike the
                // REPORT_ID-only lookup in UpdateReportStatusInDatabase.
                dsReport = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID"), "RPT_SERVICE_SAVED_DOMAINS", prm_reportid, prm_reportcode);

                if (dsReport.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows.Count > 0)
                {
                    dsReport.Tables["RPT_SERVICE_SAVED_DOMAINS"].PrimaryKey = new DataColumn[] { dsReport.Tables["RPT_SERVICE_SAVED_DOMAINS"].Columns["RPT_SERVICE_SAVED_DOMAIN_ID"] };

                    foreach (DataRow row in dsReport.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
                    {
                        // A DOMAIN_ID that is DBNull converts from an empty string and throws. The
                        // catch then logs the error and nothing is saved for any domain.
                        if (domainIds.Contains(Convert.ToInt32(row["DOMAIN_ID"].ToString())))
                        {
                            row["IS_SYNC_COMPLETED"] = "Y";
                        }
                    }


                    // All fetched rows are passed to Update, including rows this call did not
                    // change.
                    strResult = objMaster.Update(dsReport, "RPT_SERVICE_SAVED_DOMAINS", "TABLE_GENERAL", iPrincipal);
                }
            }
            catch (Exception exp)
            {
                SoldeVik.Logger.LogError.Publish(exp);
            }
            finally
            {
                objMaster = null;
                if (dsReport != null)
                {
                    dsReport.Dispose();
                    dsReport = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return strResult;
        }
        #endregion "Public Methods"

        #region "Private Methods"

        private DataTable GetLastLogonReportBasedOnNoofDaysLogin(DataTable dtReport, List<string> lstUIValues)
        {
            try
            {
                DataRow[] rows = dtReport.Select("NO_OF_DAYS_LOGIN='" + lstUIValues[1].ToString() + "'");

                if (rows.Length > 0)
                {
                     return rows.CopyToDataTable();
                }
                else
                {
                    dtReport.Clear();
                }
            }
            catch
            {

            }
            return dtReport;
        }
        #endregion "Private Methods"

    }
}
