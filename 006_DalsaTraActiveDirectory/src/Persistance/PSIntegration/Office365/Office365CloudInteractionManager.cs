/*
 * Runs caller-supplied PowerShell text against Exchange Online and returns its output as text. One
 * local runspace is opened, a remote session to the Exchange endpoint is created with basic
 * authentication, stored in $ra and imported so its cmdlets become local commands, and then the
 * caller's script runs. Every step runs on the same runspace, which carries the session variable
 * and the imported commands from one invocation to the next, so the steps must stay in this order.
 * After each checked step, any error record turns into a thrown Exception, and the runspace and
 * PowerShell objects are disposed whether the method returns or throws.
 */
using System;
using System.Text;
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using System.Collections.ObjectModel;
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Entities;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;

namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Office365
{
    public class Office365CloudInteractionManager
    {
        /// <summary>
        /// This method executes a Cmdlet against Microsoft Exchange Domain in the cloud, the Cmdlet can be a set cmdlet (meaning it will make something happend) or can be
        /// a get cmdlet (meaning it will return a value). 
        /// Cmdlets can be any document that is @ http://technet.microsoft.com/en-us/library/ee615604(v=exchg.150).aspx
        /// </summary>
        /// <param name="adminUserName">Admin username</param>
        /// <param name="adminPassword">Admin password</param>
        /// <param name="cmdlet">PowerShell cmdlet example: Get-TransportService -Identity EXFE13 | fl Name,DataEncryptionPort,DataEncryptionPort</param>
        /// <returns>String representing the cmdlet results</returns>
        public string ExecuteExchangeOnlineCmdlets(string adminUserName, string adminPassword, string cmdlet, string operation)
        {
            string cmdlet_error = string.Empty;
            LoginCredentials loginCredentials = new LoginCredentials(adminUserName, adminPassword);
            // GetCredentials returns null for null or invalid credentials, and that null is then
            // passed unchanged as the Credential parameter of New-PSSession.
            PSCredential credential = this.GetCredentials(loginCredentials);
            Runspace runspace_obj = RunspaceFactory.CreateRunspace();
            System.Management.Automation.PowerShell powerShell_obj = System.Management.Automation.PowerShell.Create();

            try
            {
                PSCommand command =  new PSCommand();
                command.AddCommand("New-PSSession");
                command.AddParameter("ConfigurationName", "Microsoft.Exchange");
                command.AddParameter("ConnectionUri", new Uri("https://ps.outlook.com/powershell/"));
                command.AddParameter("Credential", credential);
                command.AddParameter("Authentication", "Basic");
                command.AddParameter("AllowRedirection");

                powerShell_obj.Commands = command;
                runspace_obj.Open();
                // Attaching the opened runspace makes this and every later invocation share its
                // variables and imported commands.
                powerShell_obj.Runspace = runspace_obj;
                Collection<PSSession> sessions = powerShell_obj.Invoke<PSSession>();

                // Each record overwrites cmdlet_error, so only the text of the last error record
                // is kept and thrown.
                foreach (ErrorRecord error in powerShell_obj.Streams.Error)
                {
                    cmdlet_error = String.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", error.Exception, error.Exception.InnerException);
                }

                if (!string.IsNullOrEmpty(cmdlet_error))
                {
                    throw new Exception(cmdlet_error);
                }

                // The new instance is attached to the same runspace below, and that shared
                // runspace is what carries the session forward.
                powerShell_obj = System.Management.Automation.PowerShell.Create();

                command = new PSCommand();
                command.AddCommand("Set-Variable");
                command.AddParameter("Name", "ra");
                // The first returned session is used; if New-PSSession returned none and reported
                // no error, indexing an empty collection throws ArgumentOutOfRangeException.
                command.AddParameter("Value", sessions[0]);
                powerShell_obj.Commands = command;
                powerShell_obj.Runspace = runspace_obj;
                // Storing the session in the runspace variable $ra lets the Import-PSSession
                // script text below refer to it.
                powerShell_obj.Invoke();

                foreach (ErrorRecord error in powerShell_obj.Streams.Error)
                {
                    cmdlet_error = String.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", error.Exception, error.Exception.InnerException);
                }

                if (!string.IsNullOrEmpty(cmdlet_error))
                {
                    throw new Exception(cmdlet_error);
                }

                PSCommand executionPolicyCommand = new PSCommand();
                executionPolicyCommand.AddScript("Set-ExecutionPolicy RemoteSigned");
                powerShell_obj.Commands = executionPolicyCommand;
                powerShell_obj.Runspace = runspace_obj;
                // This step has no error check of its own before the import runs.
                powerShell_obj.Invoke();

                PSCommand importSessionCommand = new PSCommand();
                importSessionCommand.AddScript("Import-PSSession -AllowClobber -Session $ra");
                powerShell_obj.Commands = importSessionCommand;
                powerShell_obj.Runspace = runspace_obj;
                // Import-PSSession creates local proxy commands for the remote Exchange cmdlets,
                // and -AllowClobber lets them replace local commands with the same names, so the
                // caller's script resolves to them.
                powerShell_obj.Invoke();

                foreach (ErrorRecord error in powerShell_obj.Streams.Error)
                {
                    cmdlet_error = String.Format("The following Error happen when opening the remote Runspace: {0} | InnerException: {1}", error.Exception, error.Exception.InnerException);
                }

                if (!string.IsNullOrEmpty(cmdlet_error))
                {
                    throw new Exception(cmdlet_error);
                }

                PSCommand shellCommands = new PSCommand();
                // The test ignores case and looks for "CONFIRM" anywhere in the text. For example,
                // operation "manage" with "Set-Mailbox x" becomes "Set-Mailbox x -Confirm:$false
                // ". A null operation or cmdlet throws here, and the finally block still runs.
                if (operation.ToUpper() == "MANAGE" && !cmdlet.ToUpper().Contains("CONFIRM"))
                {
                    cmdlet += " -Confirm:$false ";
                }

                // AddScript runs the text as a script, so pipelines such as "... | fl Name" are
                // allowed.
                shellCommands.AddScript(cmdlet);
                powerShell_obj.Commands = shellCommands;
                powerShell_obj.Runspace = runspace_obj;
                Collection<PSObject> results = powerShell_obj.Invoke();

                foreach (ErrorRecord error in powerShell_obj.Streams.Error)
                {
                    cmdlet_error = String.Format("The following Error happen when running the cmdlet: {0} | InnerException: {1}", error.Exception, error.Exception.InnerException);
                }

                if (!string.IsNullOrEmpty(cmdlet_error))
                {
                    throw new Exception(cmdlet_error);
                }

                StringBuilder stringBuilder = new StringBuilder();

                // Each result goes on its own line through PSObject.ToString; no results give an
                // empty string.
                foreach (PSObject result in results)
                {
                    stringBuilder.AppendLine(result.ToString());
                }

                return stringBuilder.ToString();
            }
            finally
            {
                //close the runspace.
                runspace_obj.Dispose();
                runspace_obj = null;
                powerShell_obj.Dispose();
                powerShell_obj = null;
            }

        }

        /// <summary>
        /// Creates a PSCredential object from a LoginCredentials object
        /// </summary>
        /// <param name="loginCreds">LoginCredentials object containing username and password</param>
        /// <returns>PSCredential The user's credentials in the format used by PowerShell as a PSCredential object</returns>
        public PSCredential GetCredentials(LoginCredentials loginCreds)
        {
            PSCredential credentials = null;
            // Null or invalid credentials (IsValid false) give null instead of throwing, so
            // callers must handle a null PSCredential.
            if ((null == loginCreds) ||
                (false == loginCreds.IsValid()))
            {
                return credentials;
            }
            credentials = new PSCredential(loginCreds.Username, loginCreds.GetPasswordAsSecureString());
            return credentials;
        }
    }
}
