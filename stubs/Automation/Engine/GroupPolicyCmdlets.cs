// Part of the System.Management.Automation stand-in: the GroupPolicy module's cmdlets that edit a
// GPO's registry-based settings. GPOs are the domain's groupPolicyContainer objects under
// CN=Policies,CN=System (New-GPO makes one), reached as the program's Windows account, appSettings
// WindowsUser / WindowsPassword; their registry values (SYSVOL files, not kept here) stay in memory.
using System.Collections.Generic;
using System.Configuration;
using System.DirectoryServices;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// New-GPO, Set-GPRegistryValue, Get-GPRegistryValue.
    /// </summary>
    internal static class GroupPolicyCmdlets
    {
        /// <summary>
        /// The registry values by GPO id ("key\valueName" → type and value).
        /// </summary>
        private static readonly Dictionary<Guid, Dictionary<string, object[]>> values = new Dictionary<Guid, Dictionary<string, object[]>>();

        internal static void Register()
        {
            Cmdlets.Add("GroupPolicy", "New-GPO", "Name", NewGpo);
            Cmdlets.Add("GroupPolicy", "Set-GPRegistryValue", "Name Key ValueName Value Type", SetValue);
            Cmdlets.Add("GroupPolicy", "Get-GPRegistryValue", "Name Key ValueName", GetValue);
        }

        private static IEnumerable<object> NewGpo(CmdletCall call)
        {
            string policies = Policies();
            if (Find(policies, call.Text("Name")) != null)
            {
                throw new RuntimeException("The GPO \"" + call.Text("Name") + "\" already exists in the domain.");
            }
            Guid id = Guid.NewGuid();
            string cn = "{" + id.ToString().ToUpperInvariant() + "}";
            // The domain's DNS name from the DN: DC=test,DC=local gives test.local.
            string domain = policies.Substring(policies.IndexOf("DC=", StringComparison.OrdinalIgnoreCase)).Replace("DC=", "").Replace(",", ".");
            // Only the groupPolicyContainer object is made in the directory; the real New-GPO also
            // creates the GPO's folder and files under SYSVOL at the gPCFileSysPath written below.
            using (DirectoryEntry container = Entry(policies))
            using (DirectoryEntry gpc = container.Children.Add("CN=" + cn, "groupPolicyContainer"))
            {
                gpc.Properties["displayName"].Value = call.Text("Name");
                gpc.Properties["gPCFileSysPath"].Value = @"\\" + domain + @"\SysVol\" + domain + @"\Policies\" + cn;
                gpc.Properties["gPCFunctionalityVersion"].Value = 2;
                gpc.Properties["flags"].Value = 0;
                gpc.Properties["versionNumber"].Value = 0;
                gpc.CommitChanges();
            }
            return new object[] { Gpo(call.Text("Name"), id) };
        }

        private static IEnumerable<object> SetValue(CmdletCall call)
        {
            Guid id = Id(call);
            lock (values)
            {
                // The value goes only into memory, and versionNumber stays 0, whereas the real
                // cmdlet writes the setting to the GPO's SYSVOL files and raises its version.
                Values(id)[call.Text("Key") + "\\" + call.Text("ValueName")] = new object[] { call.Text("Type") ?? "String", call["Value"] };
            }
            return new object[] { Gpo(call.Text("Name"), id) };
        }

        private static IEnumerable<object> GetValue(CmdletCall call)
        {
            Guid id = Id(call);
            lock (values)
            {
                object[] value;
                if (!Values(id).TryGetValue(call.Text("Key") + "\\" + call.Text("ValueName"), out value))
                {
                    throw new RuntimeException("The following Group Policy registry setting was not found: \"" + call.Text("Key") + "\\" + call.Text("ValueName") + "\".");
                }
                // A record of just these four properties; the real cmdlet's result also carries
                // FullKeyPath, Hive, PolicyState and HasValue.
                return new object[] { Cmdlets.Record("KeyPath", call.Text("Key"), "ValueName", call.Text("ValueName"), "Value", value[1], "Type", value[0]) };
            }
        }

        private static Dictionary<string, object[]> Values(Guid id)
        {
            if (!values.ContainsKey(id))
            {
                values[id] = new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase);
            }
            return values[id];
        }

        /// <summary>
        /// The id of the GPO that -Name names.
        /// </summary>
        private static Guid Id(CmdletCall call)
        {
            string cn = Find(Policies(), call.Text("Name"));
            if (cn == null)
            {
                throw new RuntimeException("The GPO \"" + call.Text("Name") + "\" was not found in the domain.");
            }
            return new Guid(cn);
        }

        /// <summary>
        /// The cn ("{GUID}") of the GPO with the display name in the policies container, or null.
        /// </summary>
        private static string Find(string policies, string displayName)
        {
            using (DirectoryEntry container = Entry(policies))
            using (DirectorySearcher searcher = new DirectorySearcher(container, "(&(objectClass=groupPolicyContainer)(displayName=" + ExchangeDirectory.Escape(displayName) + "))", new[] { "cn" }))
            {
                SearchResult found = searcher.FindOne();
                return found == null ? null : (string)found.Properties["cn"][0];
            }
        }

        private static string Policies()
        {
            using (DirectoryEntry root = Entry("RootDSE"))
            {
                return "CN=Policies,CN=System," + root.Properties["defaultNamingContext"].Value;
            }
        }

        private static DirectoryEntry Entry(string dn)
        {
            return new DirectoryEntry("LDAP://" + dn, ConfigurationManager.AppSettings["WindowsUser"], ConfigurationManager.AppSettings["WindowsPassword"]);
        }

        private static PSObject Gpo(string name, Guid id)
        {
            // A record of three properties, where the real cmdlets give a Gpo object with more,
            // such as DomainName and Owner.
            return Cmdlets.Record("DisplayName", name, "Id", id, "GpoStatus", "AllSettingsEnabled");
        }
    }
}
