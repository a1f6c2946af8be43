/*
 * Inherits everything from ExchangeServer2007, including the shared runspace and the locked Run.
 * It replaces only the move: New-MoveRequest queues the move instead of running Move-Mailbox, and
 * no Confirm parameter is passed.
 */
using System.DirectoryServices;
using System.Management.Automation.Runspaces;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// Exchange 2010: as Exchange 2007, but mailboxes move by move requests.
    /// </summary>
    public class ExchangeServer2010 : ExchangeServer2007
    {
        public override string MoveMailBox(DirectoryEntry userEntry, string mailboxStore)
        {
            Command command = new Command("New-MoveRequest");
            command.Parameters.Add("Identity", userEntry.Properties["distinguishedName"].Value);
            command.Parameters.Add("TargetDatabase", mailboxStore);
            return Run(command);
        }
    }
}
