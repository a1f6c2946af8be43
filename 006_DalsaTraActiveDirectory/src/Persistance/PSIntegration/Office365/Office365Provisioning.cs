/*
 * Runs one caller-supplied PowerShell script against the Office 365 online service inside a fresh
 * runspace. It first loads the MSOnline and MSOnlineExtended modules. It then connects with the
 * admin credentials, recording any connection error in a session variable, and reads that variable
 * back. Only when no error was recorded does it run the script and turn the output into text. The
 * runspace is always closed in the finally block, so nothing carries over between calls.
 */
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Entities;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;
using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Text;
using System.Collections;

namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Office365
{
    public class Office365Provisioning
    {
        /// <summary>
        /// Replaced at the start of every ExecutePSCmdlets call; getCmdletError relies on it still
        /// holding that call's runspace.
        /// </summary>
        private Office365InteractionManager psIneractionManager;

        /// <summary>
        /// Converts string buildin cmdlets to a PsCmdlet pipeline
        /// </summary>
        /// <param name="adminUserName"></param>
        /// <param name="adminPassword"></param>
        /// <param name="psCmdlet"> predefined </param>
        /// <param name="useCredentials"></param>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="operation"></param>
        /// <returns></returns>
        public string ExecutePSCmdlets(string adminUserName, string adminPassword,string psCmdlet, bool useCredentials, string userName, string password,string operation)
        {
            psIneractionManager = new Office365InteractionManager();
            try
            {
                LoginCredentials adminLoginCreds = new LoginCredentials(adminUserName, adminPassword);
                // Null when the admin credentials are invalid; ExecuteCmdlets then sends the null
                // value as a bare -Credential switch.
                PSCredential psAdminCreds=psIneractionManager.GetCredentials(adminLoginCreds);

                PSCmdlets[] cmdlets = new PSCmdlets[5];
                cmdlets[0] = new PSCmdlets("Import-module");
                cmdlets[0].AddParameter("name", "MSOnline");
                cmdlets[1] = new PSCmdlets("Get-module");
                cmdlets[1].AddParameter("name", "MSOnline");
                cmdlets[2] = new PSCmdlets("Import-module");
                cmdlets[2].AddParameter("name", "MSOnlineExtended");
                cmdlets[3] = new PSCmdlets("Get-module");
                cmdlets[3].AddParameter("name", "MSOnlineExtended");

                cmdlets[4] = new PSCmdlets("Connect-MsolService");
                cmdlets[4].AddParameter("Credential", psAdminCreds);
                // ErrorVariable stores the connect errors in the session variable cmdlet_error
                // instead of ending the run; getCmdletError reads it next on the same runspace.
                cmdlets[4].AddParameter("ErrorVariable", "cmdlet_error");
                cmdlets[4].AddParameter("WarningVariable", "cmdlet_warning");

                psIneractionManager.ExecuteCmdlets(cmdlets);

                string cmdlet_error = string.Empty;

                cmdlet_error = getCmdletError();

                // Null means no error record was found; any other value is error text and is
                // returned in place of script output.
                if (cmdlet_error == null)
                {
                     Collection<PSObject> results = psIneractionManager.ExecuteCmdlets(psCmdlet, useCredentials, userName, password);
                    StringBuilder sb = new StringBuilder();
                    // For a MANAGE operation, in any letter case, the script still runs, but its
                    // output is dropped and an empty string is returned.
                    if (operation.ToUpper() != "MANAGE")
                    {
                        foreach (PSObject psobject in results)
                            sb.AppendLine(psobject.ToString());
                    }
                    return sb.ToString();
                }
                else{
                    return cmdlet_error;
                }
            }
            finally
            {
                psIneractionManager.closePSIneractionManager();
            }
        }

        public string getCmdletError()
        {
            string cmdlet_error = null;
            PSCmdlets[] cmdlets = new PSCmdlets[1];
            cmdlets[0] = new PSCmdlets("Get-Variable");
            cmdlets[0].AddParameter("Name", "cmdlet_error");
            Collection<PSObject> results = psIneractionManager.ExecuteCmdlets(cmdlets);

            // Get-Variable returns the variable object, whose Value is the ArrayList that
            // ErrorVariable filled.
            foreach (PSObject result in results)
            {
                if (result.Properties["Value"] != null)
                {
                    ArrayList errors = (ArrayList)result.Properties["Value"].Value;

                    if (errors.Count > 0)
                    {
                        // Each record overwrites the previous one, so when there are several
                        // errors only the last one's text is returned.
                        foreach (object val in errors)
                        {
                            ErrorRecord err = (ErrorRecord)val;
                            cmdlet_error = err.ToString();
                        }
                    }
                }
            }

            return cmdlet_error;
        }
        
    }
}
