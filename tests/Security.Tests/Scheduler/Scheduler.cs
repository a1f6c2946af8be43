using System;
using System.IO;
using System.Reflection;
using DalsaTra.Persistance;
using TortatiaMSIConfigurator;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler service (003) as the tests drive it in this process: one tick of a timer's
    /// handler, the local time the handlers read, the mail settings and the mails in the sink.
    /// </summary>
    internal static class Scheduler
    {
        private static readonly Type serviceType = typeof(ConfigParams).Assembly.GetType("ADReporterScheduler.ADReporterSchedulerService");

        public static object Service()
        {
            Database.EnsureCreated();
            if (Convert.ToInt32(DBAccess.ExecuteScalar("SELECT COUNT(*) FROM SCHEDULE_SMTP_SETTINGS")) == 0)
            {
                DBAccess.ExecuteNonQuery("INSERT INTO SCHEDULE_SMTP_SETTINGS (SMTP_SERVER, PORT_NUMBER, EMAIL_ADDRESS) VALUES ('127.0.0.1', 2525, 'scheduler@test.local')");
            }
            return Activator.CreateInstance(serviceType, true);
        }

        /// <summary>
        /// Runs the statement with the parameters given as name, value pairs; returns the first
        /// value it selects.
        /// </summary>
        public static object Sql(string sql, params object[] nameValuePairs)
        {
            DBParameter[] parameters = new DBParameter[nameValuePairs.Length / 2];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = new DBParameter((string)nameValuePairs[2 * i], nameValuePairs[2 * i + 1]);
            }
            return DBAccess.ExecuteScalar(sql, parameters);
        }

        /// <summary>
        /// Runs the timer's Elapsed handler once, as the timer does.
        /// </summary>
        public static void Tick(object service, string handler)
        {
            serviceType.GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { null, null });
        }

        /// <summary>
        /// Makes DateTime.Now read the given local time (and run on from there) until disposed, by
        /// giving this process a local time zone of the needed offset.
        /// </summary>
        public static IDisposable At(DateTime localTime)
        {
            TimeZoneInfo zone = TimeZoneInfo.CreateCustomTimeZone("Scheduler test", TimeSpan.Zero, "Scheduler test", "Scheduler test");
            typeof(TimeZoneInfo).GetField("_baseUtcOffset", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(zone, TimeSpan.FromMinutes(Math.Round((localTime - DateTime.UtcNow).TotalMinutes)));
            object cachedData = typeof(TimeZoneInfo).GetField("s_cachedData", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            cachedData.GetType().GetField("_localTimeZone", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(cachedData, zone);
            return new LocalTimeZone();
        }

        /// <summary>
        /// The mails the sink received after the given length of its log, once the text appears.
        /// </summary>
        public static string Mails(long from, string text)
        {
            TestPaths.WaitFor(() => Read(from).Contains(text), 15);
            return Read(from);
        }

        private static string Read(long from)
        {
            using (FileStream stream = new FileStream(Notifier.MailLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream))
            {
                stream.Seek(from, SeekOrigin.Begin);
                return reader.ReadToEnd();
            }
        }

        private class LocalTimeZone : IDisposable
        {
            public void Dispose()
            {
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
