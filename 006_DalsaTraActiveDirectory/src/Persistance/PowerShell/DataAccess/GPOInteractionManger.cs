using System.Management.Automation.Runspaces;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess
{
    public class GPOInteractionManger : PSInteractionManager
    {
        #region Public Methods

        /// <summary>
        /// Opens a local runspace; the GroupPolicy module is imported by the commands run in it.
        /// </summary>
        public override void InitializeRunspace()
        {
            this.PSRunspace = RunspaceFactory.CreateRunspace();
            this.PSRunspace.Open();
        }

        #endregion
    }
}
