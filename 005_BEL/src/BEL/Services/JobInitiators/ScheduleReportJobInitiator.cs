#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Persistance;
using MireVo.Reports.ReportBase.Entities;
using MireVo.Reports.ReportBase.Providers;
using SoldeVik.Logger;
using SoldeVik.QueryHelper;

#endregion using statements

namespace BEL.Services.JobInitiators
{
    /// <summary>
    /// Mails the scheduled reports that are due at the scheduler's tick (RPT_SHCEDULER_SETTINGS)
    /// and the day's audit report of the change notifier (ADCN_EVENTS).
    /// </summary>
    public class ScheduleReportJobInitiator
    {
        /// <summary>
        /// The result sets of GET_SHDL_RPT, in order.
        /// </summary>
        private static readonly string[] scheduleTables = { "RPT_SHCEDULER_SETTINGS", "SCHEDULE_REPORTS", "RPT_USERS", "SCHEDULE_FILTERS", "USER_CUSTMIZED_ATTR", "SCHEDULE_DOMAINS", "SCHEDULE_SMTP_SETTINGS" };

        /// <summary>
        /// The time of the tick: the schedules due before it are sent.
        /// </summary>
        private DateTime scheduleTime;

        public ScheduleReportJobInitiator(DateTime scheduleTime)
        {
            this.scheduleTime = scheduleTime;
        }

        /// <summary>
        /// Runs each due schedule's reports in its domains, with its filters and its owner's
        /// columns, mails them to its recipients (RPT_USERS) and moves its SCHEDULE_TIME on by its
        /// frequency (SCHEDULE_SETTINGS.FREQUENCY_TYPE: Dly a day, Wly a week, else a month).
        /// </summary>
        public void ScheduleReportValidator()
        {
            DBParameter time = new DBParameter("SCHEDULE_TIME", scheduleTime);
            if (Convert.ToInt32(DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_SHDL_RPT_COUNT"), time)) == 0)
            {
                return;
            }
            DataSet dsSchedules = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_SHDL_RPT"), scheduleTables, time);
            foreach (DataRow schedule in dsSchedules.Tables["RPT_SHCEDULER_SETTINGS"].Rows)
            {
                DataRow settings = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_SCHDULE_DTLS", "SCHEDULE_ID=@SCHEDULE_ID"), "SCHEDULE_SETTINGS",
                    new DBParameter("SCHEDULE_ID", schedule["SCHEDULE_ID"])).Tables[0].Rows[0];
                try
                {
                    SendScheduledReports(dsSchedules, schedule, settings["SCHEDULE_NAME"].ToString());
                }
                catch (Exception ex)
                {
                    LogError.Publish(ex);
                }
                finally
                {
                    // Moved on also after a failure, so a broken schedule is tried again at its
                    // next time rather than every minute.
                    DateTime next = Convert.ToDateTime(schedule["SCHEDULE_TIME"]);
                    string frequency = settings["FREQUENCY_TYPE"].ToString();
                    while (next < scheduleTime)
                    {
                        next = frequency == "Dly" ? next.AddDays(1) : frequency == "Wly" ? next.AddDays(7) : next.AddMonths(1);
                    }
                    DBAccess.ExecuteNonQuery("UPDATE RPT_SHCEDULER_SETTINGS SET SCHEDULE_TIME=@SCHEDULE_TIME WHERE SCHEDULE_ID=@SCHEDULE_ID",
                        new DBParameter("SCHEDULE_TIME", next), new DBParameter("SCHEDULE_ID", schedule["SCHEDULE_ID"]));
                }
            }
        }

        /// <summary>
        /// At 10:21, when the change notifier reads the day's audit events (002 Service1.DailyReport),
        /// mails the day's ADCN_EVENTS rows to the mail settings' address.
        /// </summary>
        public void DailyAuditReportValidator()
        {
            if (scheduleTime.ToString("HH:mm") != "10:21")
            {
                return;
            }
            DataTable events = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_ALL_ACDN_EVENTS_DAILYREPORT", "CAST(CHANGED_DATE_TIME AS DATE)=@changedDate"), "ADCN_EVENTS",
                new DBParameter("changedDate", scheduleTime.Date)).Tables[0];
            if (events.Rows.Count > 0)
            {
                DataTable smtpSettings = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_SMTP_SCHEMA"), "SCHEDULE_SMTP_SETTINGS").Tables[0];
                ScheduleMailSender.Send(smtpSettings, new[] { ScheduleMailSender.SettingsAddress(smtpSettings) }, "Active Directory Daily Audit Report " + scheduleTime.ToString("d"),
                    ScheduleMailSender.ToHtml(events, events.Columns.Cast<DataColumn>().Select(c => new KeyValuePair<string, string>(c.ColumnName, c.ColumnName))));
            }
        }

        /// <summary>
        /// The rows of one of the schedules' tables that belong to the schedule.
        /// </summary>
        private static IEnumerable<DataRow> Rows(DataSet dsSchedules, string table, DataRow schedule)
        {
            return dsSchedules.Tables[table].Rows.Cast<DataRow>().Where(r => r["SCHEDULE_ID"].ToString() == schedule["SCHEDULE_ID"].ToString());
        }

        private static void SendScheduledReports(DataSet dsSchedules, DataRow schedule, string scheduleName)
        {
            string owner = schedule["LAST_UPDATE_BY"].ToString();
            List<int> domains = Rows(dsSchedules, "SCHEDULE_DOMAINS", schedule).Select(r => Convert.ToInt32(r["DOMAIN_ID"])).ToList();
            StringBuilder body = new StringBuilder();
            foreach (DataRow report in Rows(dsSchedules, "SCHEDULE_REPORTS", schedule))
            {
                string pageCode = report["PAGE_CODE"].ToString();
                // The owner's own columns of the page, else the default ones (USER_GUID '1').
                List<DataRow> columns = dsSchedules.Tables["USER_CUSTMIZED_ATTR"].Rows.Cast<DataRow>().Where(r => r["PAGE_ID"].ToString() == report["PAGE_ID"].ToString()).ToList();
                columns = columns.Any(r => r["USER_GUID"].ToString() == owner) ? columns.Where(r => r["USER_GUID"].ToString() == owner).ToList() : columns.Where(r => r["USER_GUID"].ToString() == "1").ToList();
                Dictionary<string, string> attributes = new Dictionary<string, string>();
                List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>();
                foreach (DataRow column in columns)
                {
                    attributes[column["ATTRIBUTE_VALUE"].ToString().ToLower()] = "Column" + (attributes.Count + 1);
                    headers.Add(new KeyValuePair<string, string>("Column" + attributes.Count, column["ATTRIBUTE_TEXT"].ToString()));
                }
                ReportParameters parameters = new ReportParameters
                {
                    Domains = domains,
                    PageCode = pageCode,
                    FilterParameters = Rows(dsSchedules, "SCHEDULE_FILTERS", schedule).Where(r => r["PAGE_CODE"].ToString() == pageCode).Select(r => r["PARAM_VALUE"].ToString()).ToList(),
                    IUser = new DalsaTra.Entities.User { UserName = "admin", IsSuperAdmin = true, ImpersonationEnabled = true, UserGuid = owner },
                    ReportAttributes = attributes
                };
                DataTable reportTable = new LdapProvider().GenerateReport(parameters, new ResultTableMapper());
                body.Append("<h3>").Append(System.Net.WebUtility.HtmlEncode(report["PAGE_DESC"].ToString())).Append("</h3>").Append(ScheduleMailSender.ToHtml(reportTable, headers));
            }
            ScheduleMailSender.Send(dsSchedules.Tables["SCHEDULE_SMTP_SETTINGS"], Rows(dsSchedules, "RPT_USERS", schedule).Select(r => r["MAIL_ID"].ToString()), scheduleName, body.ToString());
        }
    }
}
