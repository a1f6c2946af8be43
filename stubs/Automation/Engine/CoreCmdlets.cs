// Part of the System.Management.Automation stand-in: the cmdlets of PowerShell itself that the code
// runs: variables, aliases, modules, execution policy, remote sessions.
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Threading;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// Set-Variable, Get-Variable, Set-Alias, Import-Module, Get-Module, Set-ExecutionPolicy,
    /// New-PSSession, Import-PSSession.
    /// </summary>
    internal static class CoreCmdlets
    {
        private static readonly string[] Policies = { "Restricted", "AllSigned", "RemoteSigned", "Unrestricted", "Bypass", "Undefined" };
        private static int sessions;

        internal static void Register()
        {
            Cmdlets.Add(null, "Set-Variable", "Name Value", SetVariable);
            Cmdlets.Add(null, "Get-Variable", "Name", GetVariable);
            Cmdlets.Add(null, "Set-Alias", "Name Value", SetAlias);
            Cmdlets.Add(null, "Import-Module", "Name", ImportModule);
            Cmdlets.Add(null, "Get-Module", "Name", GetModule);
            Cmdlets.Add(null, "Set-ExecutionPolicy", "ExecutionPolicy", SetExecutionPolicy);
            Cmdlets.Add(null, "New-PSSession", "ConfigurationName ConnectionUri Credential Authentication !AllowRedirection", NewPSSession);
            Cmdlets.Add(null, "Import-PSSession", "Session !AllowClobber", ImportPSSession);
        }

        private static IEnumerable<object> SetVariable(CmdletCall call)
        {
            call.Runspace.Variables[call.Text("Name")] = call["Value"];
            return new object[0];
        }

        private static IEnumerable<object> GetVariable(CmdletCall call)
        {
            object value;
            if (!call.Runspace.Variables.TryGetValue(call.Text("Name"), out value))
            {
                throw new RuntimeException("Cannot find a variable with the name '" + call.Text("Name") + "'.");
            }
            return new object[] { new PSVariable(call.Text("Name"), value) };
        }

        private static IEnumerable<object> SetAlias(CmdletCall call)
        {
            call.Runspace.Aliases[call.Text("Name")] = call.Text("Value");
            return new object[0];
        }

        private static IEnumerable<object> ImportModule(CmdletCall call)
        {
            // Only names that Cmdlets.IsModule knows can be imported, and nothing is loaded from
            // disk, unlike PowerShell, which searches the module path for a module file.
            if (!Cmdlets.IsModule(call.Text("Name")))
            {
                throw new RuntimeException("The specified module '" + call.Text("Name") + "' was not loaded because no valid module file was found in any module directory.");
            }
            call.Runspace.Modules.Add(call.Text("Name"));
            return new object[0];
        }

        private static IEnumerable<object> GetModule(CmdletCall call)
        {
            return call.Runspace.Modules.Where(m => Cmdlets.IsModule(m) && (call["Name"] == null || m.Equals(call.Text("Name"), StringComparison.OrdinalIgnoreCase)))
                .Select(m => Cmdlets.Record("Name", m, "ModuleType", "Manifest"));
        }

        private static IEnumerable<object> SetExecutionPolicy(CmdletCall call)
        {
            string policy = Policies.FirstOrDefault(p => p.Equals(call.Text("ExecutionPolicy"), StringComparison.OrdinalIgnoreCase));
            if (policy == null)
            {
                throw new RuntimeException("Cannot bind parameter 'ExecutionPolicy'. Cannot convert value \"" + call.Text("ExecutionPolicy") + "\" to type \"Microsoft.PowerShell.ExecutionPolicy\".");
            }
            // This only stores the policy in the runspace's state, whereas PowerShell's
            // Set-ExecutionPolicy persists it, by default for the local machine.
            call.Runspace.State["ExecutionPolicy"] = policy;
            return new object[0];
        }

        /// <summary>
        /// A session on the one endpoint served here: Exchange Online (configuration Microsoft.Exchange
        /// at ps.outlook.com), signed in with the credential of an Office 365 tenant's administrator.
        /// </summary>
        private static IEnumerable<object> NewPSSession(CmdletCall call)
        {
            Uri uri = call["ConnectionUri"] as Uri ?? new Uri(call.Text("ConnectionUri"));
            // Any endpoint other than Exchange Online at ps.outlook.com fails here with a
            // name-resolution error, whereas PowerShell attempts a WinRM connection to it.
            if (!Cmdlets.ExchangeOnline.Equals(call.Text("ConfigurationName"), StringComparison.OrdinalIgnoreCase)
                || !uri.Host.Equals("ps.outlook.com", StringComparison.OrdinalIgnoreCase))
            {
                throw new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed with the following error message : The WinRM client cannot process the request because the server name cannot be resolved.");
            }
            string tenant = Tenants.SignIn(call["Credential"] as PSCredential);
            if (tenant == null)
            {
                throw new PSRemotingTransportException("Connecting to remote server " + uri.Host + " failed with the following error message : Access is denied.");
            }
            return new object[] { new PSSession("Session" + Interlocked.Increment(ref sessions), tenant) };
        }

        /// <summary>
        /// Makes the session's commands (Exchange Online's) the runspace's, ahead of local ones.
        /// </summary>
        private static IEnumerable<object> ImportPSSession(CmdletCall call)
        {
            PSSession session = call["Session"] as PSSession;
            if (session == null)
            {
                throw new RuntimeException("Cannot bind argument to parameter 'Session' because it is null.");
            }
            foreach (string name in Cmdlets.Names(Cmdlets.ExchangeOnline))
            {
                call.Runspace.Imported[name] = session;
            }
            return new object[] { Cmdlets.Record("Name", "tmp_" + session.Name, "ModuleType", "Script") };
        }
    }
}
