/*
 * Checks that LogError.Publish appends to the application log under the test base folder, and that
 * it drops the oldest lines once the file passes its configured size. Each test records the file
 * length first and then reads the text written after that point.
 */
using System;
using System.IO;
using System.Linq;
using SoldeVik.Logger;
using Xunit;

namespace Security.Tests
{
    public class LoggerTests
    {
        private static readonly string LogFile = Path.Combine(TestPaths.BaseDir, "Logs", "Log_ApplicationLog.log");

        [Fact]
        public void PublishAppendsEntryToTheConfiguredFolder()
        {
            string marker = "logger test " + Guid.NewGuid();
            long length = TestPaths.Length(LogFile);

            LogError.Publish(new InvalidOperationException(marker));

            string text = TestPaths.WaitForWrite(LogFile, length, 10);
            Assert.Contains("Exception Information " + marker, text);
            Assert.Contains("Stack Trace:", text);
        }

        [Fact]
        public void PublishTrimsTheOldestLinesWhenTheFileIsPastItsSize()
        {
            // logFileMaxSizeInMB is 1 and NoOfLinesToRemoveInLogFile 10 in the test's App.config.
            Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
            // Twenty thousand lines of 60 to 64 characters each come to over 1.2 million bytes,
            // past the 1 MB limit, so the next publish finds the file too large.
            File.WriteAllLines(LogFile, Enumerable.Range(0, 20000).Select(i => "old line " + i + new string('.', 50)));
            string marker = "trim test " + Guid.NewGuid();

            long length = TestPaths.Length(LogFile);

            LogError.Publish(marker);

            Assert.Contains(marker, TestPaths.WaitForWrite(LogFile, length, 10));
            string[] lines = File.ReadAllLines(LogFile);
            Assert.StartsWith("old line 10.", lines[0]);
            Assert.Contains(lines, l => l.StartsWith("old line 19999."));
            // Deleting the oversized file leaves later tests a small log.
            File.Delete(LogFile);
        }
    }
}
