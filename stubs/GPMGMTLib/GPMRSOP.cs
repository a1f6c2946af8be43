// Stand-in for the Resultant Set of Policy object of the Group Policy Management COM library
// GPMGMTLib (gpmgmt.dll), which has no counterpart off Windows, where logging mode reads what a
// computer recorded. Here both modes work it out from the directory: the GPOs linked to the domain
// and the OUs above the user and the computer (or the computer's planned container), with disabled
// links, block inheritance, enforced links, the GPOs' disabled halves and their security filtering.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;

namespace GPMGMTLib
{
    /// <summary>
    /// A Resultant Set of Policy query for a user and a computer.
    /// </summary>
    public class GPMRSOP
    {
        /// <summary>
        /// Flag: leave out the computer's policy.
        /// </summary>
        internal const int NoComputer = 0x10000;

        /// <summary>
        /// Flag: leave out the user's policy.
        /// </summary>
        internal const int NoUser = 0x20000;

        private static readonly Guid ApplyGroupPolicy = new Guid(GPMPermission.ApplyGroupPolicy);
        private readonly GPMRSOPMode mode;
        private string report;

        internal GPMRSOP(GPMRSOPMode mode)
        {
            this.mode = mode;
        }

        public int PlanningFlags { get; set; }

        /// <summary>
        /// "DOMAIN\name" or a bare name of the computer.
        /// </summary>
        public string PlanningComputer { get; set; }

        /// <summary>
        /// "DOMAIN\name" or a bare logon name of the user.
        /// </summary>
        public string PlanningUser { get; set; }

        /// <summary>
        /// The DN of the container the computer is placed in (else the computer's own).
        /// </summary>
        public string PlanningComputerSOM { get; set; }

        /// <summary>
        /// The domain controller that is asked (else the directory stand-in's default server).
        /// </summary>
        public string PlanningDomainController { get; set; }

        public int LoggingFlags { get; set; }

        public string LoggingComputer { get; set; }

        public string LoggingUser { get; set; }

        /// <summary>
        /// Works out the GPOs that apply to the computer and to the user.
        /// </summary>
        public void CreateQueryResults()
        {
            bool planning = mode == GPMRSOPMode.Planning;
            int flags = planning ? PlanningFlags : LoggingFlags;
            string computer = planning ? PlanningComputer : LoggingComputer;
            string computerSom = planning && !string.IsNullOrEmpty(PlanningComputerSOM) ? PlanningComputerSOM : null;
            string user = planning ? PlanningUser : LoggingUser;
            GpmDirectory directory = new GpmDirectory(planning ? PlanningDomainController : null);
            GpmReport result = new GpmReport("Resultant Set of Policy").Section("Query").Row("Mode", mode).Row("Domain", directory.DomainName);
            // A part with neither account nor container is left out, as are those the flags leave out.
            if ((flags & NoComputer) == 0 && (!string.IsNullOrEmpty(computer) || computerSom != null))
            {
                Applied(result.Section("Computer configuration: " + computer), directory, computer, "$", computerSom, 2);
            }
            if ((flags & NoUser) == 0 && !string.IsNullOrEmpty(user))
            {
                Applied(result.Section("User configuration: " + user), directory, user, "", null, 1);
            }
            report = result.ToString();
        }

        /// <summary>
        /// Writes the report of the query results to the file.
        /// </summary>
        public GPMResult GenerateReportToFile(GPMReportType reportType, string path)
        {
            if (report == null)
            {
                throw new InvalidOperationException("There are no query results; call CreateQueryResults first.");
            }
            File.WriteAllText(path, report);
            return new GPMResult(path);
        }

        /// <summary>
        /// Adds a row per GPO that applies to the account, in the order they are applied; halfFlag is
        /// the GPO flag that disables this half (1 user, 2 computer).
        /// </summary>
        private static void Applied(GpmReport report, GpmDirectory directory, string name, string suffix, string container, int halfFlag)
        {
            List<SecurityIdentifier> sids = new List<SecurityIdentifier> { new SecurityIdentifier(WellKnownSidType.WorldSid, null), new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null) };
            SearchResult found = string.IsNullOrEmpty(name) ? null
                : directory.Search(directory.DomainDn, "(sAMAccountName=" + name.Substring(name.IndexOf('\\') + 1).TrimEnd('$') + suffix + ")", "distinguishedName").FirstOrDefault();
            if (found != null)
            {
                string dn = (string)GpmDirectory.Value(found, "distinguishedName");
                using (DirectoryEntry entry = directory.Entry(dn))
                {
                    entry.RefreshCache(new[] { "objectSid", "tokenGroups" });
                    sids.Add(new SecurityIdentifier((byte[])entry.Properties["objectSid"].Value, 0));
                    sids.AddRange(entry.Properties["tokenGroups"].Cast<byte[]>().Select(sid => new SecurityIdentifier(sid, 0)));
                    container = container ?? GpmDirectory.Parent(dn);
                }
            }
            if (container == null)
            {
                throw new ArgumentException("The account " + name + " is not in the domain " + directory.DomainName + ".");
            }
            // The containers from the domain down to the account's; blocking inheritance drops the
            // links from above that are not enforced.
            List<string> containers = new List<string>();
            for (string dn = container; dn.EndsWith(directory.DomainDn, StringComparison.OrdinalIgnoreCase); dn = GpmDirectory.Parent(dn))
            {
                containers.Insert(0, dn);
                if (dn.Length == directory.DomainDn.Length)
                {
                    break;
                }
            }
            List<KeyValuePair<string, string>> links = new List<KeyValuePair<string, string>>();
            HashSet<string> enforced = new HashSet<string>();
            foreach (string dn in containers)
            {
                using (DirectoryEntry entry = directory.Entry(dn))
                {
                    if (dn != containers[0] && (Convert.ToInt32(entry.Properties["gPOptions"].Value ?? 0) & 1) != 0)
                    {
                        links.RemoveAll(l => !enforced.Contains(l.Key + l.Value));
                    }
                    // The first link of gPLink has the highest precedence, so it is applied last.
                    foreach (KeyValuePair<string, int> link in Enumerable.Reverse(GpmDirectory.Links((string)entry.Properties["gPLink"].Value)).Where(l => (l.Value & 1) == 0))
                    {
                        links.Add(new KeyValuePair<string, string>(link.Key, dn));
                        if ((link.Value & 2) != 0)
                        {
                            enforced.Add(link.Key + dn);
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, string> link in links)
            {
                SearchResult gpo = directory.Search(directory.PoliciesDn, "(&(objectClass=groupPolicyContainer)(cn=" + link.Key + "))", "displayName", "flags", "ntSecurityDescriptor").FirstOrDefault();
                if (gpo != null && (Convert.ToInt32(GpmDirectory.Value(gpo, "flags") ?? 0) & halfFlag) == 0 && Applies((byte[])GpmDirectory.Value(gpo, "ntSecurityDescriptor"), sids))
                {
                    report.Row(GpmDirectory.Value(gpo, "displayName"), link.Key, link.Value);
                }
            }
        }

        /// <summary>
        /// Whether the security descriptor lets one of the SIDs apply the GPO (the first entry of
        /// the SIDs about that right decides, as deny entries come first).
        /// </summary>
        private static bool Applies(byte[] descriptor, List<SecurityIdentifier> sids)
        {
            foreach (GenericAce ace in new RawSecurityDescriptor(descriptor, 0).DiscretionaryAcl)
            {
                QualifiedAce q = ace as QualifiedAce;
                ObjectAce o = ace as ObjectAce;
                if (q == null || (q.AceFlags & AceFlags.InheritOnly) != 0 || (q.AccessMask & GPMPermission.ControlAccess) == 0 || !sids.Contains(q.SecurityIdentifier)
                    || (o != null && (o.ObjectAceFlags & ObjectAceFlags.ObjectAceTypePresent) != 0 && o.ObjectAceType != ApplyGroupPolicy))
                {
                    continue;
                }
                return q.AceQualifier == AceQualifier.AccessAllowed;
            }
            return false;
        }
    }
}
