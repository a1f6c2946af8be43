using System;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using System.Text;

using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;
using DalsaTra.ActiveDirectory.PowerShell;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess
{
    /// <summary>
    /// Keeps a single runspace that is created lazily by the subclass and reused until
    /// CloseRunspace.
    /// </summary>
    public abstract class PSInteractionManager
    {
        private Runspace _runspace;

        #region Properties

        public Runspace PSRunspace
        {
            get { return _runspace; }
            set { _runspace = value; }
        }

        #endregion

        #region Public Methods

        public abstract void InitializeRunspace();

        public Runspace GetRunspace()
        {
            // Subclasses have to set PSRunspace inside InitializeRunspace, or this returns null.
            if (_runspace == null)
                InitializeRunspace();

            return _runspace;
        }

        public void CloseRunspace()
        {
            if (_runspace != null)
            {
                _runspace.Close();
                _runspace.Dispose();
            }

            // Clearing the field lets the next GetRunspace open a new runspace.
            _runspace = null;
        }

        public void closePSIneractionManager()
        {
            // close the runspace
            CloseRunspace();
        }


        #region Private Methods

        private  String stripOutDashes(String str)
        {
            StringBuilder workBuf = new StringBuilder();
            foreach (char c in str)
                if (c != '-')
                    workBuf.Append(c);
            return workBuf.ToString();
        }

        public PSCredential GetCredentials(LoginCredentials loginCreds)
        {
            PSCredential psCreds = null;
            // Returns null for missing or invalid credentials, so callers have to handle a null
            // credential.
            if (loginCreds == null || !loginCreds.IsValid())
                return psCreds;

            psCreds = new PSCredential(loginCreds.Username, loginCreds.GetPasswordAsSecureString());

            return psCreds;
        }

        /// <summary>
        /// Runs each command in its own pipeline, one after another, and returns only the output of
        /// the last one; an empty array returns null.
        /// </summary>
        public Collection<PSObject> ExecuteCmdlets(PowerShellCommand[] cmdlets)
        {
            Runspace runspace = GetRunspace();
            Collection<PSObject> results = null;
            // We have to create a new pipeline for each cmdlet because we need to add parameters
            // before executing it. It seems that Exchange keeps a global runspace environment and
            // whenever we specify "-AllowClobber", it complains that the cmdlet exists before we
            // try to execute the cmdlet.
            foreach (PowerShellCommand shellCmd in cmdlets)
            {
                Pipeline pipeline = runspace.CreatePipeline();

                // Implementation for arbitrary cmdlets; a text with more than a command name (a whole
                // script line) runs as a script
                Command command = new Command(shellCmd.Command, shellCmd.Command.Trim().Contains(" "));

                foreach (String param in shellCmd.GetParameterNames())
                {
                    String arg = "-" + param;
                    CommandParameter paramObj = null;
                    Object val = shellCmd.GetParameter(param);

                    // the param is a flag so only need the name
                    if (val == null)
                    {
                        paramObj = new CommandParameter(arg);
                    }
                    else
                    {
                        // the param is a key/value pair
                        paramObj = new CommandParameter(arg, val);
                    }

                    command.Parameters.Add(paramObj);
                }

                pipeline.Commands.Add(command);

                // Give the commands to the shell manager
                // Following lines capture the data that's available after running the cmdlets
                results = pipeline.Invoke();

                // If Invoke throws, this Dispose is skipped and the pipeline is left open.
                pipeline.Dispose();
            }

            return results;
        }
        #endregion

        #endregion
    }
}
