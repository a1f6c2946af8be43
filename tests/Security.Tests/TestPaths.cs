using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Security.Tests
{
    /// <summary>
    /// Where the tests find the repository and the programs' working folder, and a wait for
    /// files that other threads or processes write.
    /// </summary>
    internal static class TestPaths
    {
        /// <summary>
        /// The folder of the test assembly: the base directory the service classes read their
        /// settings from when the tests run them in this process.
        /// </summary>
        public static string BaseDir
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string Repo
        {
            get
            {
                string dir = BaseDir;
                while (!File.Exists(Path.Combine(dir, "Security.sln")))
                {
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                }
                return dir;
            }
        }

        /// <summary>
        /// Waits until the condition holds or the timeout passes; returns the last result.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    return false;
                }
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// Length of a file, 0 when it is missing; read without opening the file, so a writer
        /// that opens it without sharing is never disturbed.
        /// </summary>
        public static long Length(string path)
        {
            FileInfo info = new FileInfo(path);
            return info.Exists ? info.Length : 0;
        }

        /// <summary>
        /// Waits until the file's length has changed from the given one and then stays the same
        /// for a moment, and returns its text.
        /// </summary>
        public static string WaitForWrite(string path, long oldLength, int seconds)
        {
            WaitFor(() => Length(path) != oldLength, seconds);
            long length;
            do
            {
                length = Length(path);
                Thread.Sleep(300);
            }
            while (length != Length(path));
            return File.Exists(path) ? File.ReadAllText(path) : string.Empty;
        }

        /// <summary>
        /// Runs a command line with bash in the repository and returns its output.
        /// </summary>
        public static string Run(string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("bash", arguments)
            {
                WorkingDirectory = Repo,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        /// <summary>
        /// Puts the change notifier's shipped settings file back beside the tests.
        /// </summary>
        public static void RestoreSample(string name)
        {
            File.Copy(Path.Combine(Repo, "002_ADChangeNotifierService", name), Path.Combine(BaseDir, name), true);
        }
    }
}
