// Stand-in for the GPO object of the Group Policy Management COM library GPMGMTLib (gpmgmt.dll),
// which has no counterpart off Windows: one groupPolicyContainer object under CN=Policies,CN=System,
// its settings being its directory attributes (GpmDirectory.SettingNames).
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Globalization;
using System.IO;
using System.Linq;
using ActiveDs;

namespace GPMGMTLib
{
    /// <summary>
    /// A GPO of a domain.
    /// </summary>
    public class GPMGPO
    {
        private readonly GPMDomain domain;
        private readonly string id;

        internal GPMGPO(GPMDomain domain, string id)
        {
            this.domain = domain;
            this.id = id;
        }

        /// <summary>
        /// The name; setting it renames the GPO in the directory at once.
        /// </summary>
        public string DisplayName
        {
            get
            {
                using (DirectoryEntry entry = Entry())
                {
                    return (string)entry.Properties["displayName"].Value;
                }
            }
            set
            {
                using (DirectoryEntry entry = Entry())
                {
                    entry.Properties["displayName"].Value = value;
                    entry.CommitChanges();
                }
            }
        }

        /// <summary>
        /// The report of the GPO; the result is its text.
        /// </summary>
        public GPMResult GenerateReport(GPMReportType reportType, ref object progress, out object cancel)
        {
            cancel = null;
            return new GPMResult(Report());
        }

        /// <summary>
        /// Writes the report of the GPO to the file; the result is the file's path.
        /// </summary>
        public GPMResult GenerateReportToFile(GPMReportType reportType, string path)
        {
            File.WriteAllText(path, Report());
            return new GPMResult(path);
        }

        /// <summary>
        /// Backs the GPO up (name, settings, permissions) into a new folder of backupDir; the result
        /// is the backup.
        /// </summary>
        public GPMResult Backup(string backupDir, string comment, ref object progress, out object cancel)
        {
            cancel = null;
            using (DirectoryEntry entry = Entry())
            {
                byte[] descriptor = ((SecurityDescriptorClass)entry.Properties["ntSecurityDescriptor"].Value).GetBytes();
                return new GPMResult(GPMBackup.Save(backupDir, id, domain.Directory.DomainName, (string)entry.Properties["displayName"].Value, comment, Settings(entry), descriptor));
            }
        }

        /// <summary>
        /// Replaces the GPO's settings with those of the backup; name and permissions stay.
        /// </summary>
        public GPMResult Import(int flags, GPMBackup backup, ref object migrationTable, ref object progress, out object cancel)
        {
            cancel = null;
            Write(backup.Settings, null, null);
            return new GPMResult(this);
        }

        /// <summary>
        /// The GPO's permissions.
        /// </summary>
        public GPMSecurityInfo GetSecurityInfo()
        {
            using (DirectoryEntry entry = Entry())
            {
                // The entries are read (and their trustees named) while the entry is bound.
                IADsAccessControlList acl = (IADsAccessControlList)((SecurityDescriptor)entry.Properties["ntSecurityDescriptor"].Value).DiscretionaryAcl;
                return new GPMSecurityInfo(acl);
            }
        }

        /// <summary>
        /// Writes the permissions into the GPO's security descriptor.
        /// </summary>
        public void SetSecurityInfo(GPMSecurityInfo securityInfo)
        {
            using (DirectoryEntry entry = Entry())
            {
                SecurityDescriptor descriptor = (SecurityDescriptor)entry.Properties["ntSecurityDescriptor"].Value;
                descriptor.DiscretionaryAcl = securityInfo.Acl;
                entry.Properties["ntSecurityDescriptor"].Value = descriptor;
                entry.CommitChanges();
            }
        }

        /// <summary>
        /// Copies the GPO's settings into a new GPO of the domain named newDisplayName, with default
        /// permissions; the result is the new GPO.
        /// </summary>
        public GPMResult CopyTo(int flags, GPMDomain targetDomain, ref object newDisplayName, ref object migrationTable, ref object progress, out object cancel)
        {
            cancel = null;
            Dictionary<string, string> settings;
            using (DirectoryEntry entry = Entry())
            {
                settings = Settings(entry);
            }
            GPMGPO copy = targetDomain.Create("{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}", (string)newDisplayName);
            copy.Write(settings, null, null);
            return new GPMResult(copy);
        }

        /// <summary>
        /// Writes settings (absent ones are removed), and the name and security descriptor unless
        /// null.
        /// </summary>
        internal void Write(Dictionary<string, string> settings, string displayName, byte[] securityDescriptor)
        {
            using (DirectoryEntry entry = Entry())
            {
                foreach (string name in GpmDirectory.SettingNames)
                {
                    string value;
                    entry.Properties[name].Value = settings.TryGetValue(name, out value) ? value : null;
                }
                if (displayName != null)
                {
                    entry.Properties["displayName"].Value = displayName;
                }
                if (securityDescriptor != null)
                {
                    entry.Properties["ntSecurityDescriptor"].Value = securityDescriptor;
                }
                entry.CommitChanges();
            }
        }

        /// <summary>
        /// The settings of a GPO's entry as text.
        /// </summary>
        internal static Dictionary<string, string> Settings(DirectoryEntry entry)
        {
            return GpmDirectory.SettingNames.Where(name => entry.Properties[name].Value != null)
                .ToDictionary(name => name, name => Convert.ToString(entry.Properties[name].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Rows of settings for a report; flags as the GPO's status.
        /// </summary>
        internal static void AddSettings(GpmReport report, Dictionary<string, string> settings)
        {
            string[] status = { "Enabled", "User configuration settings disabled", "Computer configuration settings disabled", "All settings disabled" };
            string value;
            report.Row("GPO status", status[settings.TryGetValue("flags", out value) ? int.Parse(value) & 3 : 0]);
            foreach (KeyValuePair<string, string> setting in settings.Where(s => s.Key != "flags"))
            {
                report.Row(setting.Key, setting.Value);
            }
        }

        private DirectoryEntry Entry()
        {
            return domain.Directory.Entry("CN=" + id + "," + domain.Directory.PoliciesDn);
        }

        /// <summary>
        /// The report: general data and settings, the containers the GPO is linked to, and the
        /// trustees it applies to.
        /// </summary>
        private string Report()
        {
            using (DirectoryEntry entry = Entry())
            {
                GpmReport report = new GpmReport((string)entry.Properties["displayName"].Value).Section("General")
                    .Row("Domain", domain.Directory.DomainName).Row("GPO ID", id)
                    .Row("Created", entry.Properties["whenCreated"].Value).Row("Modified", entry.Properties["whenChanged"].Value);
                AddSettings(report, Settings(entry));
                report.Section("Links");
                foreach (SearchResult linked in domain.Directory.Search(domain.Directory.DomainDn, "(gPLink=*" + id + "*)", "distinguishedName", "gPLink"))
                {
                    foreach (KeyValuePair<string, int> link in GpmDirectory.Links((string)GpmDirectory.Value(linked, "gPLink")).Where(l => l.Key.Equals(id, StringComparison.OrdinalIgnoreCase)))
                    {
                        report.Row(GpmDirectory.Value(linked, "distinguishedName"), (link.Value & 1) != 0 ? "Link disabled" : "Link enabled", (link.Value & 2) != 0 ? "Enforced" : "");
                    }
                }
                report.Section("Security filtering");
                foreach (IADsAccessControlEntry ace in (IADsAccessControlList)((SecurityDescriptor)entry.Properties["ntSecurityDescriptor"].Value).DiscretionaryAcl)
                {
                    if (ace.AceType == (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED_OBJECT && (ace.AccessMask & GPMPermission.ControlAccess) != 0
                        && string.Equals(ace.ObjectType, GPMPermission.ApplyGroupPolicy, StringComparison.OrdinalIgnoreCase))
                    {
                        report.Row(ace.Trustee);
                    }
                }
                return report.ToString();
            }
        }
    }
}
