// Part of the System.Management.Automation stand-in: the GroupPolicy module's cmdlets that edit a
// GPO's registry-based settings, on GPOs kept in memory (New-GPO makes one).
using System.Collections.Generic;
using System.Linq;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// New-GPO, Set-GPRegistryValue, Get-GPRegistryValue.
    /// </summary>
    internal static class GroupPolicyCmdlets
    {
        /// <summary>
        /// The GPOs by display name: id and registry values ("key\valueName" → type and value).
        /// </summary>
        private static readonly Dictionary<string, KeyValuePair<Guid, Dictionary<string, object[]>>> gpos = new Dictionary<string, KeyValuePair<Guid, Dictionary<string, object[]>>>(StringComparer.OrdinalIgnoreCase);

        internal static void Register()
        {
            Cmdlets.Add("GroupPolicy", "New-GPO", "Name", NewGpo);
            Cmdlets.Add("GroupPolicy", "Set-GPRegistryValue", "Name Key ValueName Value Type", SetValue);
            Cmdlets.Add("GroupPolicy", "Get-GPRegistryValue", "Name Key ValueName", GetValue);
        }

        private static IEnumerable<object> NewGpo(CmdletCall call)
        {
            lock (gpos)
            {
                if (gpos.ContainsKey(call.Text("Name")))
                {
                    throw new RuntimeException("The GPO \"" + call.Text("Name") + "\" already exists in the domain.");
                }
                gpos[call.Text("Name")] = new KeyValuePair<Guid, Dictionary<string, object[]>>(Guid.NewGuid(), new Dictionary<string, object[]>(StringComparer.OrdinalIgnoreCase));
                return new object[] { Gpo(call.Text("Name")) };
            }
        }

        private static IEnumerable<object> SetValue(CmdletCall call)
        {
            lock (gpos)
            {
                Values(call)[call.Text("Key") + "\\" + call.Text("ValueName")] = new object[] { call.Text("Type") ?? "String", call["Value"] };
                return new object[] { Gpo(call.Text("Name")) };
            }
        }

        private static IEnumerable<object> GetValue(CmdletCall call)
        {
            lock (gpos)
            {
                object[] value;
                if (!Values(call).TryGetValue(call.Text("Key") + "\\" + call.Text("ValueName"), out value))
                {
                    throw new RuntimeException("The following Group Policy registry setting was not found: \"" + call.Text("Key") + "\\" + call.Text("ValueName") + "\".");
                }
                return new object[] { Cmdlets.Record("KeyPath", call.Text("Key"), "ValueName", call.Text("ValueName"), "Value", value[1], "Type", value[0]) };
            }
        }

        private static Dictionary<string, object[]> Values(CmdletCall call)
        {
            KeyValuePair<Guid, Dictionary<string, object[]>> gpo;
            if (!gpos.TryGetValue(call.Text("Name"), out gpo))
            {
                throw new RuntimeException("The GPO \"" + call.Text("Name") + "\" was not found in the domain.");
            }
            return gpo.Value;
        }

        private static PSObject Gpo(string name)
        {
            return Cmdlets.Record("DisplayName", name, "Id", gpos[name].Key, "GpoStatus", "AllSettingsEnabled");
        }
    }
}
