// Stand-in for the backup object of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows: one backup of a GPO, the file Backup.xml in a
// folder named by the backup's id, holding the GPO's id, domain and name, the backup's time and
// comment, the GPO's settings and its security descriptor.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace GPMGMTLib
{
    /// <summary>
    /// A GPO backup.
    /// </summary>
    public class GPMBackup
    {
        private const string FileName = "Backup.xml";
        private readonly string folder;

        private GPMBackup(string folder)
        {
            this.folder = folder;
        }

        public string ID { get; private set; }

        public string GPOID { get; private set; }

        public string GPODomain { get; private set; }

        public string GPODisplayName { get; private set; }

        public DateTime Timestamp { get; private set; }

        public string Comment { get; private set; }

        internal Dictionary<string, string> Settings { get; private set; }

        internal byte[] SecurityDescriptor { get; private set; }

        /// <summary>
        /// Deletes the backup's folder.
        /// </summary>
        public void Delete()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The report of the backed-up GPO; the result is its text.
        /// </summary>
        public GPMResult GenerateReport(GPMReportType reportType, ref object progress, out object cancel)
        {
            cancel = null;
            GpmReport report = new GpmReport(GPODisplayName).Section("General").Row("Domain", GPODomain).Row("GPO ID", GPOID)
                .Row("Backup ID", ID).Row("Backed up", Timestamp).Row("Comment", Comment);
            GPMGPO.AddSettings(report, Settings);
            return new GPMResult(report.ToString());
        }

        /// <summary>
        /// Whether a folder holds a backup.
        /// </summary>
        internal static bool IsBackup(string folder)
        {
            return File.Exists(Path.Combine(folder, FileName));
        }

        /// <summary>
        /// Writes a new backup into a new folder of backupDir (created when missing).
        /// </summary>
        internal static GPMBackup Save(string backupDir, string gpoId, string domainName, string displayName, string comment, Dictionary<string, string> settings, byte[] securityDescriptor)
        {
            string id = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
            string folder = Path.Combine(backupDir, id);
            Directory.CreateDirectory(folder);
            new XElement("Backup", new XAttribute("ID", id), new XAttribute("GPOID", gpoId), new XAttribute("GPODomain", domainName),
                new XAttribute("GPODisplayName", displayName ?? ""), new XAttribute("Timestamp", DateTime.Now.ToString("o", CultureInfo.InvariantCulture)),
                new XAttribute("Comment", comment ?? ""),
                settings.Select(s => new XElement("Setting", new XAttribute("Name", s.Key), s.Value)),
                new XElement("SecurityDescriptor", Convert.ToBase64String(securityDescriptor))).Save(Path.Combine(folder, FileName));
            return Load(folder);
        }

        /// <summary>
        /// The backup in a folder; fails when there is none.
        /// </summary>
        internal static GPMBackup Load(string folder)
        {
            XElement backup = XElement.Load(Path.Combine(folder, FileName));
            return new GPMBackup(folder)
            {
                ID = (string)backup.Attribute("ID"),
                GPOID = (string)backup.Attribute("GPOID"),
                GPODomain = (string)backup.Attribute("GPODomain"),
                GPODisplayName = (string)backup.Attribute("GPODisplayName"),
                Timestamp = DateTime.Parse((string)backup.Attribute("Timestamp"), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
                Comment = (string)backup.Attribute("Comment"),
                Settings = backup.Elements("Setting").ToDictionary(s => (string)s.Attribute("Name"), s => s.Value),
                SecurityDescriptor = Convert.FromBase64String(backup.Element("SecurityDescriptor").Value)
            };
        }
    }
}
