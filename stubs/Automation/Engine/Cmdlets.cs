// Part of the System.Management.Automation stand-in: the cmdlets it knows (each with its snap-in or
// module, its parameters and what it does) and how a call binds its arguments and runs.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Runspaces;
using System.Reflection;

namespace System.Management.Automation.Engine
{
    /// <summary>
    /// An argument of a command call: a named parameter (with its value, or a switch / a name whose
    /// value is the next argument), or a positional value (Name null).
    /// </summary>
    internal struct Argument
    {
        internal readonly string Name;
        internal readonly object Value;
        internal readonly bool HasValue;

        internal Argument(string name, object value, bool hasValue)
        {
            Name = name;
            Value = value;
            HasValue = hasValue;
        }
    }

    /// <summary>
    /// A cmdlet: its snap-in or module (null: always there), parameters in positional order ("!" marks
    /// a switch) and body, which returns the output objects and throws for an error.
    /// </summary>
    internal class CmdletInfo
    {
        internal string Module;
        internal string Name;
        internal string[] Parameters;
        internal Func<CmdletCall, IEnumerable<object>> Body;

        internal string Parameter(string name)
        {
            return Parameters.Select(p => p.TrimStart('!')).FirstOrDefault(p => p.Equals(name, StringComparison.OrdinalIgnoreCase));
        }

        internal bool IsSwitch(string name)
        {
            return Parameters.Contains("!" + name, StringComparer.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// The table of cmdlets, and running one.
    /// </summary>
    internal static class Cmdlets
    {
        internal const string ExchangeSnapIn = "Microsoft.Exchange.Management.PowerShell.E2010";
        internal const string ExchangeOnline = "Microsoft.Exchange";
        private static readonly string[] CommonSwitches = { "Confirm", "WhatIf", "Verbose", "Debug" };
        private static readonly string[] CommonValues = { "ErrorAction", "WarningAction", "ErrorVariable", "WarningVariable" };
        private static readonly List<CmdletInfo> table = new List<CmdletInfo>();
        private static readonly HashSet<string> modules = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "MSOnlineExtended" };

        static Cmdlets()
        {
            CoreCmdlets.Register();
            ExchangeCmdlets.Register();
            OnlineCmdlets.Register();
            GroupPolicyCmdlets.Register();
        }

        internal static void Add(string module, string name, string parameters, Func<CmdletCall, IEnumerable<object>> body)
        {
            table.Add(new CmdletInfo { Module = module, Name = name, Parameters = parameters.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), Body = body });
            if (module != null)
            {
                modules.Add(module);
            }
        }

        /// <summary>
        /// The names of a module's cmdlets.
        /// </summary>
        internal static IEnumerable<string> Names(string module)
        {
            return table.Where(c => c.Module == module).Select(c => c.Name);
        }

        internal static bool IsSnapIn(string name)
        {
            return ExchangeSnapIn.Equals(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Whether Import-Module finds the module.
        /// </summary>
        internal static bool IsModule(string name)
        {
            return modules.Contains(name) && !IsSnapIn(name) && !ExchangeOnline.Equals(name, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs a cmdlet (or alias) of the runspace once, or once per input object that gives its
        /// Identity. Errors of the cmdlet are written to errors (and -ErrorVariable); an unknown command
        /// or parameter is thrown.
        /// </summary>
        internal static List<object> Run(Runspace runspace, string name, List<Argument> arguments, List<object> input, List<ErrorRecord> errors)
        {
            string target;
            PSSession session;
            name = runspace.Aliases.TryGetValue(name, out target) ? target : name;
            runspace.Imported.TryGetValue(name, out session);
            CmdletInfo info = table.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)
                && (session != null ? c.Module == ExchangeOnline : c.Module == null || runspace.Modules.Contains(c.Module)));
            if (info == null)
            {
                throw new CommandNotFoundException(name);
            }
            CmdletCall call = new CmdletCall(runspace, session, info, arguments);
            List<object> output = new List<object>();
            bool perInput = input != null && input.Count > 0 && info.Parameter("Identity") != null && call["Identity"] == null;
            foreach (object item in perInput ? input : new List<object> { null })
            {
                try
                {
                    if (item != null)
                    {
                        call.Bind("Identity", IdentityOf(item));
                    }
                    output.AddRange(info.Body(call).ToList());
                }
                catch (Exception e)
                {
                    e = e is TargetInvocationException ? e.InnerException : e;
                    call.Errors.Add(new ErrorRecord(e));
                }
            }
            if (call["ErrorVariable"] != null)
            {
                runspace.Variables[call.Text("ErrorVariable")] = new ArrayList(call.Errors);
            }
            if (call["WarningVariable"] != null)
            {
                runspace.Variables[call.Text("WarningVariable")] = new ArrayList();
            }
            errors.AddRange(call.Errors);
            return output;
        }

        internal static bool IsCommon(string name, out bool isSwitch)
        {
            isSwitch = CommonSwitches.Contains(name, StringComparer.OrdinalIgnoreCase);
            return isSwitch || CommonValues.Contains(name, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A custom object of name / value pairs.
        /// </summary>
        internal static PSObject Record(params object[] namesAndValues)
        {
            List<KeyValuePair<string, object>> values = new List<KeyValuePair<string, object>>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                values.Add(new KeyValuePair<string, object>((string)namesAndValues[i], namesAndValues[i + 1]));
            }
            return new PSObject(values);
        }

        private static object IdentityOf(object item)
        {
            PSObject o = item as PSObject ?? new PSObject(item);
            PSPropertyInfo p = o.Properties["DistinguishedName"] ?? o.Properties["Identity"] ?? o.Properties["Name"];
            return p != null ? p.Value : o.ToString();
        }
    }

    /// <summary>
    /// One call of a cmdlet: the runspace, the remote session the cmdlet was imported from, the bound
    /// parameters (names in any case) and the errors written.
    /// </summary>
    internal class CmdletCall
    {
        private readonly Dictionary<string, object> bound = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        internal readonly List<ErrorRecord> Errors = new List<ErrorRecord>();

        /// <summary>
        /// Binds the arguments as PowerShell does: by name, switches, then positional values to the
        /// parameters not yet bound, in order.
        /// </summary>
        internal CmdletCall(Runspace runspace, PSSession session, CmdletInfo info, List<Argument> arguments)
        {
            Runspace = runspace;
            Session = session;
            for (int i = 0; i < arguments.Count; i++)
            {
                Argument a = arguments[i];
                bool isSwitch;
                string name = a.Name == null ? info.Parameters.Where(p => !p.StartsWith("!") && !bound.ContainsKey(p)).FirstOrDefault()
                    : info.Parameter(a.Name) ?? (Cmdlets.IsCommon(a.Name, out isSwitch) ? a.Name : null);
                if (name == null)
                {
                    throw new RuntimeException(a.Name == null ? "A positional parameter cannot be found that accepts argument '" + a.Value + "'."
                        : "A parameter cannot be found that matches parameter name '" + a.Name + "'.");
                }
                if (a.HasValue || a.Name == null)
                {
                    bound[name] = a.Value;
                }
                else if (info.IsSwitch(name) || (Cmdlets.IsCommon(name, out isSwitch) && isSwitch))
                {
                    bound[name] = true;
                }
                else if (i + 1 < arguments.Count && arguments[i + 1].Name == null)
                {
                    bound[name] = arguments[++i].Value;
                }
                else
                {
                    throw new RuntimeException("Missing an argument for parameter '" + name + "'. Specify a parameter of type 'System.String' and try again.");
                }
            }
        }

        internal Runspace Runspace { get; private set; }

        internal PSSession Session { get; private set; }

        /// <summary>
        /// A parameter's value; null when not given.
        /// </summary>
        internal object this[string name]
        {
            get { object value; return bound.TryGetValue(name, out value) ? value : null; }
        }

        /// <summary>
        /// A parameter's value as text; null when not given.
        /// </summary>
        internal string Text(string name)
        {
            object value = this[name];
            return value == null ? null : value is PSObject ? ((PSObject)value).ToString() : Convert.ToString(value);
        }

        internal void Bind(string name, object value)
        {
            bound[name] = value;
        }
    }
}
