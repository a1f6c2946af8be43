using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Security.Tests
{
    /// <summary>
    /// The computers of the WMI stand-in as the tests use them: a fresh copy of the sample data
    /// file wmi.xml as the tests' data file wmi.test.xml, and WQL queries to check it.
    /// </summary>
    internal static class Wmi
    {
        public const string Namespace = @"\root\CIMV2";

        public static void Reset()
        {
            File.WriteAllText(Path.Combine(TestPaths.BaseDir, "wmi.test.xml"), File.ReadAllText(Path.Combine(TestPaths.BaseDir, "wmi.xml")));
        }

        public static List<ManagementObject> Query(string computer, string wql)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new ManagementScope(@"\\" + computer + Namespace), new ObjectQuery(wql)))
            {
                return searcher.Get().Cast<ManagementObject>().ToList();
            }
        }
    }
}
