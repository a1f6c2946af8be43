using System.Collections.ObjectModel;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;

namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Exchange
{
    /// <summary>
    /// Runs Exchange Management Shell scripts in the runspace of the Exchange version's server.
    /// </summary>
    public class PSInteractionManager
    {
        /// <summary>
        /// Runs the script; with useCredentials the credential goes with it as a parameter. Errors that
        /// stop the script are thrown.
        /// </summary>
        public Collection<PSObject> ExecuteCmdlets(string script, string exchVersion, bool useCredentials, string userName, string password)
        {
            using (Pipeline pipeline = ((ExchangeServerBase)ExchangeSereverManager.ExchangeServer(exchVersion)).GetPowershellPipeline())
            {
                Command command = new Command(script, true);
                if (useCredentials)
                {
                    command.Parameters.Add("Credential", new PSCredential(userName, new LoginCredentials(userName, password).GetPasswordAsSecureString()));
                }
                pipeline.Commands.Add(command);
                return pipeline.Invoke();
            }
        }
    }
}
