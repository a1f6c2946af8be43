/*
 * Starts and stops the change notifier with the repository's service script. It checks the process
 * by the pid in the lock file and by its /proc command line, and treats growth of the application
 * log as the first poll. The second test hides Rules_Settings.xml while the service runs, expects
 * a log entry that names it with the process still alive, and moves the file back in the outer
 * finally.
 */
using System;
using System.IO;
using Xunit;

namespace Security.Tests
{
    public class ServiceHostTests
    {
        private static bool IsRunning(int pid)
        {
            // True only while /proc still has the pid and its command line names the notifier's
            // executable, so a reused pid reads as stopped.
            return File.Exists("/proc/" + pid + "/cmdline")
                && File.ReadAllText("/proc/" + pid + "/cmdline").Contains("ADChangeNotifierService.exe");
        }

        [Fact]
        public void ChangeNotifierStartsPollsAndStopsFromTheReadmeCommands()
        {
            string lockFile = Path.Combine(TestPaths.Repo, ".run", "adcn", "service.lock");
            string log = Path.Combine(TestPaths.Repo, "002_ADChangeNotifierService", "bin", "Debug", "net48", "Logs", "Log_ApplicationLog.log");
            // Log length before start. Any growth past it counts as the first poll's entry.
            long logLength = TestPaths.Length(log);

            Assert.Contains("adcn started", TestPaths.Run("scripts/service.sh adcn start"));
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            try
            {
                Assert.True(IsRunning(pid));
                // The poll timer fires after a minute; its first poll leaves an entry in the error log
                // (the trial check finds no expiry file here).
                Assert.True(TestPaths.WaitFor(() => TestPaths.Length(log) > logLength, 90));
            }
            finally
            {
                Assert.Contains("adcn stopped", TestPaths.Run("scripts/service.sh adcn stop"));
            }
            // Checked after stop, so the process is known to be gone, not just reported stopped.
            Assert.False(IsRunning(pid));
        }

        [Fact]
        public void APollWithoutTheRulesFileIsLoggedAndTheServiceKeepsRunning()
        {
            string bin = Path.Combine(TestPaths.Repo, "002_ADChangeNotifierService", "bin", "Debug", "net48");
            string rules = Path.Combine(bin, "Rules_Settings.xml");
            string log = Path.Combine(bin, "Logs", "Log_ApplicationLog.log");
            long logLength = TestPaths.Length(log);
            File.Move(rules, rules + ".away");
            try
            {
                Assert.Contains("adcn started", TestPaths.Run("scripts/service.sh adcn start"));
                int pid = int.Parse(File.ReadAllText(Path.Combine(TestPaths.Repo, ".run", "adcn", "service.lock")).Trim());
                try
                {
                    // Only text past logLength is searched, so an older entry that names the file
                    // cannot end the wait.
                    Assert.True(TestPaths.WaitFor(() => TestPaths.Length(log) > logLength && File.ReadAllText(log).Substring((int)logLength).Contains("Rules_Settings.xml"), 90));
                    Assert.True(IsRunning(pid));
                }
                finally
                {
                    // The outer finally moves the rules file back only after this stop has run.
                    TestPaths.Run("scripts/service.sh adcn stop");
                }
            }
            finally
            {
                File.Move(rules + ".away", rules);
            }
        }
    }
}
