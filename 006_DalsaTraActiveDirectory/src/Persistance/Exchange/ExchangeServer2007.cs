/*
 * Carries out the mailbox operations as Exchange cmdlets. Each public method builds one Command
 * with its parameters and hands it to Run. Run creates a pipeline on the runspace of the single
 * static ExchangeObjectsManager, invokes it under a lock, and turns the result into "Success" or
 * an error text. Because every instance shares that runspace, a preferred server set by
 * SetExchDCForcefully stays in effect for the cmdlets run after it.
 */
using System;
using System.DirectoryServices;
using System.Management.Automation.Runspaces;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// Exchange 2007: the mailbox operations as Exchange Management Shell cmdlets, run in the
    /// process's one runspace with the Exchange snap-in (ExchangeObjectsManager), so that a preferred
    /// domain controller holds for the later cmdlets.
    /// </summary>
    public class ExchangeServer2007 : ExchangeServerBase, IExchangeServer
    {
        /// <summary>
        /// Static, so all instances, ExchangeServer2010 included, share one manager and its
        /// runspace; Run locks on this object.
        /// </summary>
        private static readonly ExchangeObjectsManager shell = new ExchangeObjectsManager();

        /// <summary>
        /// Each call returns a new pipeline, which Run disposes after invoking it.
        /// </summary>
        public override Pipeline GetPowershellPipeline()
        {
            return shell.GetRunspace().CreatePipeline();
        }

        /// <summary>
        /// Only the alias comes from parms (index 3); the user and the database are passed by
        /// distinguished name.
        /// </summary>
        public string CreateMailBox(DirectoryEntry userEntry, string[] parms, DirectoryEntry storeEntry, object[] showInAddressBook)
        {
            Command command = new Command("Enable-Mailbox");
            command.Parameters.Add("Identity", userEntry.Properties["distinguishedName"].Value);
            command.Parameters.Add("Database", storeEntry.Properties["distinguishedName"].Value);
            command.Parameters.Add("Alias", parms[3]);
            return Run(command);
        }

        public string DeleteMailBox(DirectoryEntry userEntry)
        {
            Command command = new Command("Disable-Mailbox");
            command.Parameters.Add("Identity", userEntry.Properties["distinguishedName"].Value);
            // Confirm set to false keeps the cmdlet from prompting for confirmation.
            command.Parameters.Add("Confirm", false);
            return Run(command);
        }

        public string DelegateMailBox(DirectoryEntry userEntry, string delegateUser, int permission, string friendlyDomain, string mailBoxRights)
        {
            Command command = new Command("Add-MailboxPermission");
            command.Parameters.Add("Identity", userEntry.Properties["distinguishedName"].Value);
            command.Parameters.Add("User", friendlyDomain.Split('.')[0] + "\\" + delegateUser);
            // The rights text is split on commas into a string array: "FullAccess,SendAs" passes
            // two values.
            command.Parameters.Add("AccessRights", mailBoxRights.Split(','));
            return Run(command);
        }

        /// <summary>
        /// Virtual so that ExchangeServer2010 can replace Move-Mailbox with a move request.
        /// </summary>
        public virtual string MoveMailBox(DirectoryEntry userEntry, string mailboxStore)
        {
            Command command = new Command("Move-Mailbox");
            command.Parameters.Add("Identity", userEntry.Properties["distinguishedName"].Value);
            command.Parameters.Add("TargetDatabase", mailboxStore);
            command.Parameters.Add("Confirm", false);
            return Run(command);
        }

        public string SetExchDCForcefully(int domainId, string preferredServer)
        {
            Command command = new Command("Set-AdServerSettings");
            command.Parameters.Add("PreferredServer", preferredServer);
            return Run(command);
        }

        public string CreateQueryBasedGroup(ExchQueryBasedGroup queryBasedGroup)
        {
            Command command = new Command("New-DynamicDistributionGroup");
            command.Parameters.Add("Name", queryBasedGroup.QueryBasedGroupName);
            command.Parameters.Add("OrganizationalUnit", queryBasedGroup.OrganizationalUnit);
            command.Parameters.Add("RecipientFilter", queryBasedGroup.RecipientFilter);
            return Run(command);
        }

        /// <summary>
        /// Runs the cmdlet: "Success", else the text of its first error.
        /// </summary>
        protected string Run(Command command)
        {
            // The lock serializes cmdlets from all threads and instances on the shared runspace,
            // which can run only one pipeline at a time.
            lock (shell)
            {
                try
                {
                    using (Pipeline pipeline = GetPowershellPipeline())
                    {
                        pipeline.Commands.Add(command);
                        pipeline.Invoke();
                        // Only the first record in the error stream is read, so later errors are
                        // not reported. A cmdlet failure that throws ends in the catch instead and
                        // returns the exception message.
                        object error = pipeline.Error.Read();
                        return error == null ? "Success" : error.ToString();
                    }
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }
    }
}
