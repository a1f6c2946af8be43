/*
 * Runs group policy PowerShell scripts through a lazily created GPOInteractionManger, always
 * importing the GroupPolicy module first, and reports the outcome as a string rather than
 * throwing.
 */
using DalsaTra.Filters;
using System;
using System.Collections.ObjectModel;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Management.Automation;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.PowerShell;
using System.Management.Automation.Runspaces;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess
{
    public class GPOEDITING_POWERSHELL : PowerShellProvisioning
    {
        public override PSInteractionManager PSManager
        {
            get
            {
                if (base.PSManager == null)
                {
                    base.PSManager = new GPOInteractionManger();
                }
                return base.PSManager;
            }
            set
            {
                // The assigned value is discarded; any set installs a fresh GPOInteractionManger
                // instead.
                base.PSManager = new GPOInteractionManger();
            }
        }
        /// <summary>
        /// Executes shell scripts after importing the GroupPolicy module
        /// </summary>
        /// <param name="cmds"></param>
        /// <returns>"Success" when the scripts produced output, the error message on failure</returns>
        public string ExecuteShells(string[] cmds)
        {
            string status = string.Empty;
            try
            {
                // One extra slot holds the import, shifting every script by one; for two scripts
                // the batch is the import, cmds[0], then cmds[1].
                PowerShellCommand[] cmdObjs = new PowerShellCommand[cmds.Length + 1];
                cmdObjs[0] = new PowerShellCommand("Import-Module GroupPolicy");
                for (int i = 1; i <= cmds.Length; i++)
                {
                    cmdObjs[i] = new PowerShellCommand(cmds[i - 1]);
                }
                Collection<PSObject> results = PSManager.ExecuteCmdlets(cmdObjs);
                // Status becomes Success on the first output object. A run with no output returns
                // the empty string, and any exception, including one from a null cmds array,
                // returns its message.
                foreach (PSObject result in results)
                {
                    status = "Success";
                    break;
                }
                return status;
            }
            catch (Exception Ex)
            {
                return Ex.Message;
            }
        }
    }
}
