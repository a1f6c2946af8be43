/*
 * Wraps one PowerShell runspace that is created on first use and reused for every command until it
 * is closed. GetRunspace opens it on demand. ExecuteCmdlets runs either a list of structured
 * commands, one pipeline each, or a single script string. CloseRunspace disposes the runspace and
 * clears the field, so the next call starts afresh. Because the runspace is shared state, modules
 * and variables set by one call stay visible to later calls until CloseRunspace.
 */
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Entities;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;
using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Text;
using System.Text.RegularExpressions;

namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Office365
{
    public class Office365InteractionManager
    {
        #region Runspace and Pipeline handling

        /// <summary>
        /// Null means there is no open runspace; it is assigned by InitializeRunspace or the
        /// PSRunspace setter and reset by CloseRunspace.
        /// </summary>
        private Runspace _runspace;

        public void InitializeRunspace()
        {
            PSRunspace = RunspaceFactory.CreateRunspace();

            StringBuilder executableScript = new StringBuilder();
            PSRunspace = RunspaceFactory.CreateRunspace();
            // Opened before any pipeline is created, because a pipeline cannot run on an unopened
            // runspace.
            PSRunspace.Open();
            // Defines a powershell alias for the system Windows PowerShell executable inside this
            // runspace, so later scripts that call powershell resolve to it.
            executableScript.Append("Set-Alias powershell $env:windir\\System32\\WindowsPowerShell\\v1.0\\powershell.exe");
            Pipeline pipeline = PSRunspace.CreatePipeline();
            pipeline = PSRunspace.CreatePipeline(executableScript.ToString());
            var result = pipeline.Invoke();
        }


        public Runspace PSRunspace
        {
            get { return _runspace; }
            set { _runspace = value; }
        }

        public Runspace GetRunspace()
        {
            // The first caller pays the cost of opening the runspace; later callers get the same
            // instance.
            if (_runspace == null)
            {
                InitializeRunspace();
            }
            return _runspace;
        }

        public void CloseRunspace()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }
             // Cleared even when nothing was open, so GetRunspace always builds a new runspace
             // after this call.
             _runspace = null;
        }

        #endregion

        #region ManagePSCmdlets
        //close psIineraction
        public void closePSIneractionManager()
        {
                CloseRunspace();
        }
        #endregion

        #region credentials
        public PSCredential GetCredentials(LoginCredentials loginCreds)
        {
            PSCredential psCredential = null;

            // Returns null instead of throwing when credentials are missing or invalid, so callers
            // receive a null PSCredential in that case.
            if (loginCreds == null || !loginCreds.IsValid())
            {
                return psCredential;
            }
            psCredential = new PSCredential(loginCreds.Username, loginCreds.GetPasswordAsSecureString());
            return psCredential;
        }

        #endregion

        #region PSCmdlets


        public Collection<PSObject> ExecuteCmdlets(PSCmdlets[] cmdlets)
        {
            Runspace runspace = GetRunspace();
            Collection<PSObject> results = null;
            // Each command runs in its own pipeline on the shared runspace, so imported modules
            // and variables carry over from one command to the next.
            foreach (PSCmdlets ps in cmdlets)
            {
                Pipeline pipeline = runspace.CreatePipeline();
                Command cmd = new Command(ps.Command);
                foreach (String parameterName in ps.GetParameterNames())
                {
                    string name = "-" + parameterName;
                    CommandParameter parameter = null;
                    object value = ps.GetParameter(parameterName);
                    // A null value adds a bare switch such as "-Force"; otherwise the name and
                    // value are passed together.
                    if (value == null)
                    {
                        parameter = new CommandParameter(name);
                    }
                    else
                    {
                        parameter = new CommandParameter(name, value);
                    }
                    cmd.Parameters.Add(parameter);
                }
                pipeline.Commands.Add(cmd);
                results = pipeline.Invoke();
                pipeline.Dispose();
            }
            // Only the last command's output is returned, and an empty cmdlets array returns null.
            return results;
        }
        #endregion

        #region Extended Cmdlets Implementation
        /// <summary>
        /// This method runs a string input script, after removing credential parameters that may be wrongly introduced while building the cmdlets
        /// </summary>
        /// <param name="cmdlets"></param>
        /// <param name="useCredentials"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public Collection<PSObject> ExecuteCmdlets(string cmdlets, bool useCredentials, string userName, string password)
        {

            string script = cmdlets;
            // Strips credential text from the script so that the only credential used is the one
            // attached below; for example, "Get-X -Credential $c" becomes "Get-X   $c".
            if (cmdlets.ToUpper().Contains("-CREDENTIAL"))
            {
                script = Regex.Replace(cmdlets, "-CREDENTIAL", " ", RegexOptions.IgnoreCase);
            }
            else if (cmdlets.ToUpper().Contains("CREDENTIAL"))
            {
                script = Regex.Replace(cmdlets, "CREDENTIAL", " ", RegexOptions.IgnoreCase);
            }
            Runspace runspace = GetRunspace();
            Collection<PSObject> results = null;

            Pipeline pipeline = runspace.CreatePipeline();
            // The second argument marks the text as a script, so the whole string runs instead of
            // being looked up as one command name.
            Command cmd = new Command(script, true);
            if (useCredentials)
            {
                LoginCredentials userLoginCreds = new LoginCredentials(userName, password);
               PSCredential psCredential = GetCredentials(userLoginCreds);
                cmd.Parameters.Add("Credential", psCredential);
            }
            pipeline.Commands.Add(cmd);
            results = pipeline.Invoke();

            // After Invoke, Read takes the first record from the error stream; if its text is
            // non-blank it is thrown as an Exception.
            PipelineReader<object> pipelineReader = pipeline.Error;
            if (pipelineReader != null)
            {
                string error = string.Empty;
               object errorValue = pipelineReader.Read();
                if (errorValue != null && errorValue.ToString() != "")
                {
                    error += errorValue.ToString();
                }
                if (!string.IsNullOrWhiteSpace(error))
                {
                    throw new Exception(error);
                }
            }
            pipeline.Dispose();
            return results;
        }
        #endregion
    }
}
