/*
 * Runs a scheduled report for every domain saved against a report code and stores the rows in
 * USER_LOGON_REPORTS. GenerateReoprt loads the service configuration and marks the service row as
 * picked up. For each domain it builds ReportParameters, calls ReportBaseManager.GenerateReport,
 * passes the table to DumpDataToDatabase and flags that domain as synced. After the loop it sets
 * the report status to "Y". DumpDataToDatabase reshapes the table, deletes earlier rows for the
 * same report, code and domain, then inserts the new ones.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SoldeVik.BFL;
using SoldeVik.QueryHelper;
using SoldeVik.Logger;
using MireVo.Reports.ReportBase;
using MireVo.Reports.ReportBase.Entities;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using System.Security.Principal;

using DalsaTra;
using BEL.Services.ReportsWithService;

using System.Net.Mail;


namespace BEL.Services.ReportsProcessors
{
    /// <summary>
    /// Holds per-run state in its fields, which GenerateReoprt fills before it calls the other
    /// methods.
    /// </summary>
    public class LogonHourBasedProcessor : IReportProcessor
    {
        /// <summary>
        /// Set only inside GenerateReoprt to a fixed super-admin user object; DumpDataToDatabase
        /// hands it to SearchManager, so calling that method before GenerateReoprt passes null.
        /// </summary>
        private IUser iUser;
        /// <summary>
        /// Each saving method creates a new instance on entry and sets it back to null in its
        /// finally block; none of them calls another while holding it.
        /// </summary>
        private MasterFacade objMaster = null;
        /// <summary>
        /// Names given to GetDataSet for the result sets of GET_REPORTSERVICE_DTLS_BY_REPORTCODE,
        /// in this order; USER_GUID is read from the first, and the whole DataSet goes to the
        /// manager for domains and filter values.
        /// </summary>
        private string[] serviceTables = new string[] { "REPORTS_FROM_SERVICE", "RPT_SERVICE_SAVED_DOMAINS", "RPT_SERVICE_SAVED_FILTER_PARAMS" };
        /// <summary>
        /// Created at the start of GenerateReoprt and cleared in its finally block; it supplies the
        /// domain list, filter values, attribute list and report type.
        /// </summary>
        BEL.Services.ReportsWithService.ReportsByServiceManager objReportByServiceManager = null;

        /// <summary>
        /// retVal stays the empty string on every path, so success or failure shows only in the
        /// status columns and the error log. If anything outside the per-domain loop throws, for
        /// example when the code has no REPORTS_FROM_SERVICE row, the error is logged and
        /// swallowed, and later status updates are skipped.
        /// </summary>
        public string GenerateReoprt(int reportID, string reportCode)
        {
            string retVal = string.Empty;
            string userGuid = string.Empty;
            DataSet dsReportConfigData = null;
            List<int> scheduledDomainIds = null;
            List<string> lstScheduledOus = null;
            List<string> filterParameters = null;
            Dictionary<string, string> dicReportAttributes = null;
            Dictionary<string, KeyValuePair<string, string>> dicAdditionalProperties = null;
            try
            {

                // The report itself runs as this hard-coded super-admin; the scheduling user's
                // GUID is used only for audit columns and the principal passed to saves.
                this.iUser = new DalsaTra.Entities.User();
                iUser.UserName = "admin";
                iUser.IsSuperAdmin = true;
                iUser.ImpersonationEnabled = true;
                iUser.UserGuid = "1";

                dsReportConfigData = new DataSet();
                objReportByServiceManager = new BEL.Services.ReportsWithService.ReportsByServiceManager();
                scheduledDomainIds = new List<int>();
                
                DalsaTra.Persistance.DBParameter dbParReportCode = new DalsaTra.Persistance.DBParameter("REPORT_CODE", reportCode);
                // One call fills all three tables named in serviceTables, filtered by the
                // REPORT_CODE parameter.
                dsReportConfigData = DalsaTra.Persistance.DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_REPORTSERVICE_DTLS_BY_REPORTCODE"), serviceTables, dbParReportCode);
                // Only the first service row is read; an empty table throws here and lands in the
                // outer catch.
                userGuid = dsReportConfigData.Tables["REPORTS_FROM_SERVICE"].Rows[0]["USER_GUID"].ToString();
                IIdentity iUserIdentity = new GenericIdentity(userGuid);
                // The principal has the scheduling user's GUID as its name and no roles; every
                // MasterFacade save below receives it.
                GenericPrincipal iUserPrincipal = new GenericPrincipal(iUserIdentity, null);
                //to update the status in reports_from_service table
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", iUserPrincipal);

                //get the domains list
                scheduledDomainIds = objReportByServiceManager.GetScheduledDomainForServiceReport(dsReportConfigData);


                // Each domain runs inside its own try, so a failure is logged and the loop moves
                // on to the next domain.
                foreach (int domainID in scheduledDomainIds)
                {
                    
                    // Declared inside the loop so the finally block disposes this domain's table;
                    // DumpDataToDatabase also disposes the table it is given.
                    DataTable dtReportResult = null;
                    try
                    {
                        lstScheduledOus = new List<string>();

                        filterParameters = new List<string>();

                        dicReportAttributes = new Dictionary<string, string>();
                        dicAdditionalProperties = new Dictionary<string, KeyValuePair<string, string>>();

                        dtReportResult = new DataTable();




                        #region GetConfigurationParameterValues
                        // Read again for each domain from the same configuration DataSet, so every
                        // domain gets the same filter values.
                        filterParameters = objReportByServiceManager.GetScheduleConfigParameterValuesForServiceReport(dsReportConfigData);

                        #endregion

                        #region getReportAttributes
                        //here we are getting only attributes which the report will use to get the data---
                        dicReportAttributes = objReportByServiceManager.GetAllAttributesForServiceReport(reportID);
                       
                        // Both columns are dropped from the directly requested attributes and are
                        // supplied instead through the mapper's AdditionalProperties below.
                        if (dicReportAttributes.ContainsKey("ouname"))
                        {
                            dicReportAttributes.Remove("ouname");
                        }
                        if (dicReportAttributes.ContainsKey("expirationtime"))
                        {
                            dicReportAttributes.Remove("expirationtime");
                        }

                        // Each entry is keyed by a result column name and holds a pair:
                        // distinguishedname with ouname, pwdlastset with expirationtime.
                        dicAdditionalProperties.Add("ouname",new KeyValuePair<string,string>("distinguishedname","ouname"));
                        dicAdditionalProperties.Add("expirationtime",new KeyValuePair<string,string>("pwdlastset","expirationtime"));


                        #endregion
                        

                        #region passOUS
                        // The list was created empty at the top of this iteration and nothing adds
                        // to it, so OUs is always passed as null.
                        if (lstScheduledOus.Count == 0)
                        {
                            lstScheduledOus = null;
                        }
                        #endregion

                        #region map

                        // The cast to the concrete ResultTableMapper is what allows
                        // AdditionalProperties to be set; GenerateReport receives the interface
                        // variable.
                        DalsaTra.Utils.IResultMapper objResultMapper = new DalsaTra.ActiveDirectory.Utils.ResultTableMapper();
                        ((DalsaTra.ActiveDirectory.Utils.ResultTableMapper)objResultMapper).AdditionalProperties = dicAdditionalProperties;
                        #endregion

         
                        // Domains holds only the current domain, so each GenerateReport call
                        // covers one domain, whose rows are saved and flagged on their own.
                        ReportParameters reportParameters = new ReportParameters
                        {
                            Domains = new List<int>() { domainID },
                            OUs = lstScheduledOus,
                            PageCode = reportCode,
                            FilterParameters = filterParameters,
                            IUser = this.iUser,
                            ReportType = objReportByServiceManager.GetReportType(reportCode),
                            ReportAttributes = dicReportAttributes
                        };
        

                        dtReportResult = ReportBaseManager.GenerateReport(reportParameters, objResultMapper);
                       
                      
                       

                        // Rows are saved before the sync flag is set, so on success a domain is
                        // flagged only after its insert.
                        DumpDataToDatabase(dtReportResult, domainID, reportID, reportCode, userGuid, iUserPrincipal);

                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainID }, reportCode, reportID, iUserPrincipal);

                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                        // The domain is flagged as well when it failed, so IS_SYNC_COMPLETED
                        // becomes "Y" either way.
                        UpdateDomainReportStatusInDatabase(userGuid, new List<int>() { domainID }, reportCode, reportID, iUserPrincipal);
                    }
                    finally
                    {
                        if (dtReportResult != null)
                        {
                            dtReportResult.Dispose();
                            dtReportResult = null;
                        }

                        /* Releasing as garbage values */



                        lstScheduledOus = null;
                        
                        filterParameters = null;
                        
                        dicReportAttributes = null;
                        dicAdditionalProperties = null;
                    }
                }

                // Reached once every domain has been tried; the non-blank "Y" argument is what
                // makes UpdateReportStatusInDatabase write REPORT_STATUS.
                UpdateReportStatusInDatabase(userGuid, reportCode, reportID, "", iUserPrincipal, "Y");

            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                #region dispose objects

                objReportByServiceManager = null;
                if (dsReportConfigData != null)
                {
                    dsReportConfigData.Dispose();
                    dsReportConfigData = null;
                }

                scheduledDomainIds = null;

                lstScheduledOus = null;
                filterParameters = null;

                dicReportAttributes = null;
                dicAdditionalProperties = null;

                // Collect, wait for pending finalizers, then collect again so objects released by
                // finalizers are reclaimed too.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
                #endregion
            }
            return retVal;
        }


        /// <summary>
        /// Turns one domain's report table into USER_LOGON_REPORTS rows and inserts them after
        /// deleting earlier rows for the same report ID, code and domain. Returns the result of
        /// objMaster.Create. Exceptions, apart from a failed delete, are rethrown, and the given
        /// table is disposed on every path.
        /// </summary>
        public string DumpDataToDatabase(DataTable dtReport, int domainId, int reportId, string reportCode, string userGuid, IPrincipal iPrincipal)
        {
            string retVal = string.Empty;
            string listDomains = string.Empty;
            List<int> lstDomains = null;
            SearchManager objSearchManager = null;
            Dictionary<string, string> ouIdDic = null;
            DataSet dsUserLogonReports = null;
            try
            {
                #region Codevelop_Commented
                objMaster = new MasterFacade();
                lstDomains = new List<int>();
                ouIdDic = new Dictionary<string, string>();


                // Columns added without a type become string columns; only USER_LOGON_REPORTS_ID
                // (int) and the two date columns are typed, and columns already present are left
                // as they are.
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
                    dtReport.Columns.Add("USER_LOGON_REPORTS_ID", typeof(int));
                }

                // The only existing column that is renamed rather than added; rows keep their
                // domain names under DOMAIN_NAME.
                if (dtReport.Columns.Contains("Domain Name")) //lets rename it to DOMAIN NAME
                {
                    dtReport.Columns["Domain Name"].ColumnName = "DOMAIN_NAME";
                }

                //add new domain_id column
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

                // Matches the table name passed to objMaster.Create and used in the DELETE below.
                dtReport.TableName = "USER_LOGON_REPORTS";
                dtReport.Columns["USER_LOGON_REPORTS_ID"].AutoIncrement = true;


                // Holds only domainId, so the IN list built below always has exactly one entry.
                if (!lstDomains.Contains(domainId))
                {
                    lstDomains.Add(domainId);
                }



                objSearchManager = new SearchManager(domainId, iUser);
                // OU lookup for this domain, matched below against each row's OUNAME text; rows
                // with no match leave CONTAINERGUID unset.
                ouIdDic = objSearchManager.GetAllOUContainerGuidAndDistingName();



                // IDs restart at 1 on every call, so each domain's rows are numbered 1..n
                // independently.
                int id = 1;
                foreach (DataRow dr in dtReport.Rows)
                {
                    // A row that throws part way, for example when there is no OUNAME column,
                    // keeps the fields written before the failure; the loop then moves to the next
                    // row.
                    try
                    {
                        dr["REPORT_ID"] = reportId;
                        dr["REPORT_CODE"] = reportCode;
                        dr["USER_LOGON_REPORTS_ID"] = id++;
                        dr["DOMAIN_ID"] = domainId;
                        if (ouIdDic.ContainsKey(dr["OUNAME"].ToString()))
                        {
                            dr["CONTAINERGUID"] = ouIdDic[dr["OUNAME"].ToString()];
                        }

                        //retrieve the last value from the objectclass
                        if (dtReport.Columns.Contains("OBJECTCLASS") && dr["objectClass"] != null)
                        {
                            // Only values containing objectClassSeprator are split, on
                            // MultiValueSeparator, and the last part is kept; a value of three
                            // separated parts becomes just the third.
                            if (dr["objectClass"].ToString() != "" && dr["objectClass"].ToString().Contains(ReportsByServiceManager.objectClassSeprator))
                            {
                                string[] objectClassPart = dr["objectClass"].ToString().Split(ReportsByServiceManager.MultiValueSeparator);
                                dr["OBJECTCLASS"] = objectClassPart[objectClassPart.Length - 1];
                            }
                        }

                        dr["CREATED_BY"] = userGuid;
                        dr["CREATED_DATE"] = DateTime.Now;
                        dr["LAST_UPDT_BY"] = userGuid;
                        dr["LAST_UPDT_DATE"] = DateTime.Now;

                        // SetAdded is allowed only on an Unchanged row, so AcceptChanges comes
                        // first; together they mark the row as new, whatever its earlier state, so
                        // Create inserts it.
                        dr.AcceptChanges();
                        dr.SetAdded();
                    }
                    catch
                    {
                        // ignored
                    }
                }
                // Set after numbering so the key covers the IDs just assigned.
                dtReport.PrimaryKey = new DataColumn[] { dtReport.Columns["USER_LOGON_REPORTS_ID"] };



                //Save the datatable

                foreach (int domId in lstDomains)
                {
                    listDomains = listDomains + domId.ToString() + ",";
                }

                // Removes the trailing comma: for domain 7 the loop gives "7," and this leaves
                // "7".
                listDomains = listDomains.Substring(0, listDomains.Length - 1);

                try
                {
                    // Runs before the insert so a rerun replaces earlier rows; if the delete fails
                    // the error is dropped and the insert still goes ahead.
                    DalsaTra.Persistance.DBAccess.ExecuteNonQuery("DELETE FROM USER_LOGON_REPORTS WHERE REPORT_ID='" + reportId + "' AND REPORT_CODE='" + (reportCode ?? string.Empty).Replace("'", "''") + "' AND DOMAIN_ID IN (" + listDomains + ")");
                }
                catch
                {
                }

                dsUserLogonReports = new DataSet();
                // Create receives the table inside a DataSet, under the USER_LOGON_REPORTS name
                // set above.
                dsUserLogonReports.Tables.Add(dtReport);

                retVal = objMaster.Create(dsUserLogonReports, "USER_LOGON_REPORTS", "TABLE_GENERAL", iPrincipal);

                #endregion
            }

            catch (Exception)
            {
                throw;
            }
            finally
            {
                objMaster = null;
                objSearchManager = null;
                // The caller's table is disposed here, so it cannot be used once this method
                // returns.
                if (dtReport != null)
                {
                    dtReport.Dispose();
                }
                if (dsUserLogonReports != null)
                {
                    dsUserLogonReports.Dispose();
                    dsUserLogonReports = null;
                }
                lstDomains = null;
                ouIdDic = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return retVal;
        }


        /// <summary>
        /// Every matching row is updated. Errors are logged, not thrown.
        /// </summary>
        public string UpdateReportStatusInDatabase(string userGuid, string ReportCode, int reportId, string statusMessage, IPrincipal iPrincipal, string reportStatus = null)
        {
            string retVal = string.Empty;
            DataSet dsReports = null;

            try
            {
                objMaster = new MasterFacade();

                dsReports = new DataSet();


                // Rows are chosen by REPORT_ID alone, given as a quoted literal; REPORT_CODE is
                // then overwritten on every returned row.
                dsReports = DalsaTra.Persistance.DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", "REPORT_ID='" + reportId + "'"), "REPORTS_FROM_SERVICE");

                // With no matching row nothing is sent to Update and the empty string is returned.
                if (dsReports.Tables["REPORTS_FROM_SERVICE"].Rows.Count > 0)
                {
                    // REPORTS_FROM_SERVICE_ID is set as the table's key before the rows go to
                    // Update.
                    dsReports.Tables["REPORTS_FROM_SERVICE"].PrimaryKey = new DataColumn[] { dsReports.Tables["REPORTS_FROM_SERVICE"].Columns["REPORTS_FROM_SERVICE_ID"] };

                    foreach (DataRow serviceRow in dsReports.Tables["REPORTS_FROM_SERVICE"].Rows)
                    {
                        serviceRow["REPORT_ID"] = reportId;
                        serviceRow["REPORT_CODE"] = ReportCode;
                        // IS_SCHEDULED is set to "N" on both the opening and the closing call from
                        // GenerateReoprt.
                        serviceRow["IS_SCHEDULED"] = "N";
                        serviceRow["STATUS_MESSAGE"] = statusMessage;
                        // Any non-blank reportStatus writes "Y", whatever its text; null or blank
                        // leaves REPORT_STATUS as loaded.
                        if (!string.IsNullOrWhiteSpace(reportStatus))
                        {
                            serviceRow["REPORT_STATUS"] = "Y";
                        }
                        serviceRow["LAST_UPDT_BY"] = userGuid;
                        serviceRow["LAST_UPDT_DATE"] = DateTime.Now;
                    }

                    retVal = objMaster.Update(dsReports, "REPORTS_FROM_SERVICE", "TABLE_GENERAL", iPrincipal);
                }

            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }

            finally
            {
                objMaster = null;
                if (dsReports != null)
                {
                    dsReports.Dispose();
                    dsReports = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
            return retVal;
        }





        /// <summary>
        /// Flags IS_SYNC_COMPLETED as "Y" on the saved-domain rows for this report ID and code
        /// whose DOMAIN_ID is in domainIds; all other rows stay as loaded. Any error is logged and
        /// the whole update is skipped. Returns Update's result, or the empty string.
        /// </summary>
        public string UpdateDomainReportStatusInDatabase(string userGuid, List<int> domainIds, string ReportCode, int reportId, IPrincipal iPrincipal)
        {
            string retVal = string.Empty;
            DataSet dsScheduledDomains = null;

            try
            {
                objMaster = new MasterFacade();

                dsScheduledDomains = new DataSet();
                DalsaTra.Persistance.DBParameter dbParReportId = new DalsaTra.Persistance.DBParameter("REPORT_ID", reportId);
                DalsaTra.Persistance.DBParameter dbParReportCode = new DalsaTra.Persistance.DBParameter("REPORT_CODE", ReportCode);
                dsScheduledDomains = DalsaTra.Persistance.DBAccess.GetDataSet(SoldeVik.QueryHelper.QueryHelper.GetQuery("GET_RPT_SERVICE_SAVED_DOMAINS_BY_RPTID"), "RPT_SERVICE_SAVED_DOMAINS", dbParReportId, dbParReportCode);

                // An empty result means nothing is sent to Update.
                if (dsScheduledDomains.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows.Count > 0)
                {
                    dsScheduledDomains.Tables["RPT_SERVICE_SAVED_DOMAINS"].PrimaryKey = new DataColumn[] { dsScheduledDomains.Tables["RPT_SERVICE_SAVED_DOMAINS"].Columns["RPT_SERVICE_SAVED_DOMAIN_ID"] };

                    foreach (DataRow dr in dsScheduledDomains.Tables["RPT_SERVICE_SAVED_DOMAINS"].Rows)
                    {
                        // DOMAIN_ID is converted through its text; a value that is not a number,
                        // or a null domainIds, throws into the catch and no row is saved.
                        if (domainIds.Contains(Convert.ToInt32(dr["DOMAIN_ID"].ToString())))
                        {
                            dr["IS_SYNC_COMPLETED"] = "Y";
                        }
                    }

                    retVal = objMaster.Update(dsScheduledDomains, "RPT_SERVICE_SAVED_DOMAINS", "TABLE_GENERAL", iPrincipal);
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }

            finally
            {
                objMaster = null;
                if (dsScheduledDomains != null)
                {
                    dsScheduledDomains.Dispose();
                    dsScheduledDomains = null;
                }

                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }

            return retVal;
        }

    }
}
