#region using statements

using System;
using System.Collections.Generic;
using System.Data;
using ActiveDs;
using DalsaTra.ActiveDirectory.Persistance;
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
    /// Sends the notifications that are due at the scheduler's tick: each password expiry
    /// notifier (PWD_EXPIRY_NOTIFIER) mails the users of its domain whose password expires within
    /// its number of days. The mailbox size notifiers (MAIL_BOX_NOTIFIER) need the mailboxes'
    /// sizes from Exchange and are not sent.
    /// </summary>
    public class NotificationsJobInitiator
    {
        /// <summary>
        /// The time of the tick: the notifiers whose START_TIME is before it are due.
        /// </summary>
        private DateTime notificationTime;

        public NotificationsJobInitiator(DateTime notificationTime)
        {
            this.notificationTime = notificationTime;
        }

        /// <summary>
        /// Sends each due password expiry notifier's mails and moves its START_TIME on to the next
        /// day.
        /// </summary>
        public void NotificationsValidator()
        {
            DBParameter time = new DBParameter("START_TIME", notificationTime);
            if (Convert.ToInt32(DBAccess.ExecuteScalar(QueryHelper.GetQuery("GET_SHDL_PWD_COUNT"), time)) == 0)
            {
                return;
            }
            DataSet dsNotifiers = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_SHDL_PWD_RPT"), new[] { "PWD_EXPIRY_NOTIFIER", "SCHEDULE_SMTP_SETTINGS" }, time);
            foreach (DataRow notifier in dsNotifiers.Tables["PWD_EXPIRY_NOTIFIER"].Rows)
            {
                try
                {
                    NotifyPasswordExpiry(notifier, dsNotifiers.Tables["SCHEDULE_SMTP_SETTINGS"]);
                }
                catch (Exception ex)
                {
                    LogError.Publish(ex);
                }
                finally
                {
                    DateTime next = Convert.ToDateTime(notifier["START_TIME"]);
                    while (next < notificationTime)
                    {
                        next = next.AddDays(1);
                    }
                    DBAccess.ExecuteNonQuery("UPDATE PWD_EXPIRY_NOTIFIER SET START_TIME=@START_TIME WHERE PWD_EXPIRY_NOTIFIER_ID=@PWD_EXPIRY_NOTIFIER_ID",
                        new DBParameter("START_TIME", next), new DBParameter("PWD_EXPIRY_NOTIFIER_ID", notifier["PWD_EXPIRY_NOTIFIER_ID"]));
                }
            }
        }

        /// <summary>
        /// Mails each user with a mail address whose password expires within the notifier's days
        /// (the soon-to-expire password report) the day it expires: pwdLastSet plus the domain's
        /// maxPwdAge.
        /// </summary>
        private static void NotifyPasswordExpiry(DataRow notifier, DataTable smtpSettings)
        {
            int domainId = Convert.ToInt32(notifier["DOMAIN_ID"]);
            DalsaTra.Entities.User iUser = new DalsaTra.Entities.User { UserName = "admin", IsSuperAdmin = true, ImpersonationEnabled = true, UserGuid = "1" };
            ReportParameters parameters = new ReportParameters
            {
                Domains = new List<int> { domainId },
                PageCode = "RPT_SNTOEXPUSRPWD",
                FilterParameters = new List<string> { "soontoexpirepasswords", notifier["NO_OF_DAYS"].ToString() },
                IUser = iUser,
                ReportAttributes = new Dictionary<string, string> { { "samaccountname", "Column1" }, { "mail", "Column2" }, { "pwdlastset", "Column3" } }
            };
            DataTable users = new LdapProvider().GenerateReport(parameters, new ResultTableMapper());
            long maxPwdAge;
            using (ActiveDirectoryAccess domain = new ActiveDirectoryAccess(domainId, iUser))
            {
                LargeInteger age = (LargeInteger)domain.DirectoryEntry.Properties["maxPwdAge"].Value;
                maxPwdAge = ((long)age.HighPart << 32) | (uint)age.LowPart;
            }
            foreach (DataRow user in users.Rows)
            {
                if (user["Column2"] == DBNull.Value)
                {
                    continue;
                }
                DateTime expires = DateTime.FromFileTimeUtc(Convert.ToInt64(user["Column3"]) - maxPwdAge).ToLocalTime();
                ScheduleMailSender.Send(smtpSettings, new[] { user["Column2"].ToString() }, "Your password expires on " + expires.ToString("d"),
                    "The password of your account " + System.Net.WebUtility.HtmlEncode(user["Column1"].ToString()) + " expires on " + expires.ToString("f") + ". Please change it before then.");
            }
        }
    }
}
