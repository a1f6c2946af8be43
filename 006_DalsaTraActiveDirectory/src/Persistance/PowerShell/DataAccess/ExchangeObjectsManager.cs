/*
 * Supplies the runspace for PSInteractionManager. InitializeRunspace builds a configuration that
 * loads the Microsoft.Exchange.Management.Powershell.e2010 snap-in, then creates and opens the
 * runspace and stores it in PSRunspace. The base class calls this from GetRunspace only while no
 * runspace is held.
 */
using System.Management.Automation;
using System.Management.Automation.Runspaces;

using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess
{
    public class ExchangeObjectsManager : PSInteractionManager
    {
        #region Public Methods
        
        public override void InitializeRunspace()
        {
            RunspaceConfiguration psConfig = RunspaceConfiguration.Create();
            PSSnapInException snapInExcept = null;
            psConfig.AddPSSnapIn("Microsoft.Exchange.Management.Powershell.e2010", out snapInExcept); // Generic Exchange PSSnapInName

            this.PSRunspace = RunspaceFactory.CreateRunspace(psConfig);
            this.PSRunspace.Open();
        }

        #endregion
    }
}
