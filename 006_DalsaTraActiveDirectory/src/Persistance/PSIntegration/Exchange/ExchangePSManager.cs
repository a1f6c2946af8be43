/*
 * Runs a cmdlet text through PSInteractionManager.ExecuteCmdlets with the given Exchange version
 * and optional credentials. It then joins the text of every returned PSObject, each followed by a
 * line break; an empty result gives an empty string.
 */
using System.Text;
using System.Management.Automation;
using System.Management.Automation.Runspaces;



namespace DalsaTra.ActiveDirectory.Persistance.PSIntegration.Exchange
{
    public class ExchangePSManager
    {
        public string ExecutePSCmdlets(string cmdlet, string exchVersion, bool useCredentials, string userName, string password)
        {
            var psMgr = new PSInteractionManager();
            var results = psMgr.ExecuteCmdlets(cmdlet, exchVersion, useCredentials, userName, password);
            var sb = new StringBuilder();
            foreach (PSObject obj in results)
            {
                sb.AppendLine(obj.ToString());
            }

            return sb.ToString();
        }
    }
}
