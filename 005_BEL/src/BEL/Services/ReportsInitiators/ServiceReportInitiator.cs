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
    /// Decides whether the background process has to be initiated for a service report, and runs
    /// the report's processor when a REPORTS_FROM_SERVICE row asks for it.
    /// </summary>
    public abstract class ServiceReportInitiator : IReportInitiator
    {
        /// <summary>
        /// This property holds the report code
        /// </summary>
        private readonly string reportCode;
        /// <summary>
        /// This property holds the report id
        /// </summary>
        private readonly int reportID;

        protected ServiceReportInitiator(string reportCode, int reportID)
        {
            this.reportCode = reportCode;
            this.reportID = reportID;
        }

        /// <summary>
        /// The processor that generates the report.
        /// </summary>
        protected abstract IReportProcessor CreateProcessor();

        /// <summary>
        /// This method process the service report requested and invokes the report processor 
        /// accordingly which generates the service report in a background
        /// </summary>
        public void ProcessServiceReport()
        {
            IReportProcessor objProcessor = null;

            try
            {

                // The processor runs only if some REPORTS_FROM_SERVICE row for this code still has
                // IS_SCHEDULED 'Y'.
                if (IsReportScheduled())
                {
                    objProcessor = CreateProcessor();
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
