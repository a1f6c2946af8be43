#region using statements

using System;

using BEL.Services.ReportsProcessors;
using SoldeVik.Logger;
using System.Data;
using SoldeVik.QueryHelper;
using DalsaTra.Persistance;
#endregion using statements

namespace BEL.Services.ReportsInitiators
{
    /// <summary>
    /// This IReportInitiator service decides wheather the backgorund process has to be initiated or not for generation of the access control list of the forest report.
    /// </summary>
    public class AccessControlListForForestInitiator : IReportInitiator
    {
        /// <summary>
        /// This property holds the report code
        /// </summary>
        private string reportCode = "RPT_ACLOFFOREST";
        /// <summary>
        /// This property holds the report id
        /// </summary>
        private int reportID = 40803;
        /// <summary>
        /// This method process the service report requested and invokes the report processor 
        /// accordingly which generates the service report in a background
        /// </summary>
        public void ProcessServiceReport()
        {
            AccessControlListForForestProcessor objProcessor = null;

            try
            {

                // The processor runs only if some REPORTS_FROM_SERVICE row for this code still has
                // IS_SCHEDULED 'Y'.
                if (IsReportScheduled())
                {
                    objProcessor = new AccessControlListForForestProcessor();
                    // The processor is called directly on this thread, so this method does not
                    // return until the whole report has been generated.
                    objProcessor.GenerateReoprt(reportID, reportCode);

                }
            }
            catch (Exception ex)
            {
                //Log the exception
                LogError.Publish(ex);
            }
            finally
            {
                objProcessor = null;
                // Both collections are forced around the wait for finalizers, so objects freed by
                // finalizers are reclaimed in the same pass.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                GC.Collect();
            }
        }
        /// <summary>
        /// Confirms the report is scheduled or not.
        /// </summary>
        /// <returns>retrun flase if not scheduled else true</returns>
        public bool IsReportScheduled()
        {
            bool retVal = false;
            DataTable dtAdScheduledReports = null;
            try
            {
                dtAdScheduledReports = new DataTable();
                // On any query failure the error is logged and false is returned, so that run is
                // skipped instead of failing.
                dtAdScheduledReports = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_REPORTS_FROM_SERVICE", "REPORT_CODE='" + reportCode + "' AND IS_SCHEDULED='Y'")).Tables[0];
                // Any number of matching rows counts as scheduled. The code only checks that at
                // least one row exists.
                if (dtAdScheduledReports.Rows.Count > 0)
                {
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                LogError.Publish(ex);
            }
            finally
            {
                if (dtAdScheduledReports != null)
                {
                    dtAdScheduledReports.Dispose();
                    dtAdScheduledReports = null;
                }
            }
            return retVal;
        }
    }
}
