/*
 * Calls the scheduler service object's timer handlers directly and checks the companion process by
 * the pid in its lock file. The first test stops the companion, starts it twice, then recycles it
 * at a faked time just after midnight. The second test breaks the app config so OnStart fails,
 * then searches only the newly written part of the application log.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's timers that start the companion service every three minutes and stop it
    /// once after midnight, through the ServiceController stand-in; in the tests the companion is
    /// the change notifier (002) under mono-service.
    /// </summary>
    public class ADReporterSchedulerServiceTests
    {
        private static readonly string lockFile = Path.Combine(TestPaths.Repo, ".run", "adcn", "service.lock");

        private static string Pid()
        {
            // Returns an empty string when there is no lock file, which IsRunning reads as not
            // running.
            return File.Exists(lockFile) ? File.ReadAllText(lockFile).Trim() : string.Empty;
        }

        private static bool IsRunning(string pid)
        {
            // A pid counts only if its /proc cmdline names ADChangeNotifierService.exe, so a pid
            // reused by another program reads as stopped.
            return pid.Length > 0 && File.Exists("/proc/" + pid + "/cmdline") && File.ReadAllText("/proc/" + pid + "/cmdline").Contains("ADChangeNotifierService.exe");
        }

        [Fact]
        public void TheCompanionIsStartedOnceAndStoppedAfterMidnight()
        {
            object service = Scheduler.Service();
            TestPaths.Run("scripts/service.sh adcn stop");
            try
            {
                Scheduler.Tick(service, "_serviceStarter_Elapsed");
                string pid = Pid();
                Assert.True(IsRunning(pid));
                Scheduler.Tick(service, "_serviceStarter_Elapsed");
                // The second start tick must not launch another process, so the pid in the lock
                // file is unchanged.
                Assert.Equal(pid, Pid());
                Assert.True(IsRunning(pid));

                // The clock reads 00:10 today, after midnight, when the recycle timer stops the
                // companion.
                using (Scheduler.At(DateTime.Today.AddMinutes(10)))
                {
                    Scheduler.Tick(service, "_serviceRecycle_Elapsed");
                }
                Assert.False(IsRunning(pid));
            }
            finally
            {
                TestPaths.Run("scripts/service.sh adcn stop");
            }
        }

        [Fact]
        public void AStartThatFailsIsLogged()
        {
            object service = Scheduler.Service();
            string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            string config = File.ReadAllText(configFile);
            string log = Path.Combine(TestPaths.BaseDir, "Logs", "Log_ApplicationLog.log");
            // Log length before the call. Only text written after it is searched.
            long length = TestPaths.Length(log);
            // Half of the config text is malformed, which makes OnStart fail. The full text is
            // written back in finally.
            File.WriteAllText(configFile, config.Substring(0, config.Length / 2));
            try
            {
                // OnStart is non-public, so it is invoked through reflection with an empty
                // argument array.
                service.GetType().GetMethod("OnStart", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, new object[] { new string[0] });
            }
            finally
            {
                File.WriteAllText(configFile, config);
            }
            Assert.Contains("ADReporterSchedulerService.OnStart", TestPaths.WaitForWrite(log, length, 10).Substring((int)length));
        }
    }
}
