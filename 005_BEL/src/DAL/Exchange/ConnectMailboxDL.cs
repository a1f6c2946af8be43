/*
 * Connects disconnected mailboxes by running Connect-Mailbox in a shell pipeline chosen by the
 * domain's Exchange server version. The version is looked up once. Each mailbox then gets its own
 * pipeline, is audited on success, and adds one TortatiaMessage. When one mailbox fails, the
 * failure becomes an error message and the loop moves on. A single mailbox returns its own
 * message; any other count returns one bulk message.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.Exchange;
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;
using DataClasses.Entities;

namespace DAL.Exchange
{
    /// <summary>
    /// Connects disconnected mailboxes to users through the Exchange Management Shell of the
    /// domain's Exchange version (Connect-Mailbox; Exchange 2007 and later).
    /// </summary>
    public class ConnectMailboxDL
    {
        /// <summary>
        /// Connects each mailbox; one message per mailbox, combined for more than one.
        /// </summary>
        public TortatiaMessage Update(List<ConnectMailbox> mailboxes, int domainId, IUser iUser, Dictionary<string, object> miscParams)
        {
            // This lookup is outside the per-mailbox try, so a failure here throws out of the
            // method before any mailbox is processed.
            string version = new ExchangeManager(domainId, iUser).GetExchangeServerVersion(domainId, iUser);
            List<TortatiaMessage> messages = new List<TortatiaMessage>();
            foreach (ConnectMailbox mailbox in mailboxes)
            {
                try
                {
                    // Each mailbox gets a new pipeline, disposed when its command is done.
                    using (Pipeline pipeline = ((ExchangeServerBase)ExchangeSereverManager.ExchangeServer(version)).GetPowershellPipeline())
                    {
                        Command command = new Command("Connect-Mailbox");
                        command.Parameters.Add("Identity", mailbox.Identity);
                        command.Parameters.Add("Database", mailbox.Database);
                        command.Parameters.Add("User", mailbox.User);
                        if (!string.IsNullOrEmpty(mailbox.Alias))
                        {
                            command.Parameters.Add("Alias", mailbox.Alias);
                        }
                        pipeline.Commands.Add(command);
                        pipeline.Invoke();
                        // Invoke returns normally when the command only writes errors to the error
                        // stream. The first error record is rethrown, so it is reported through
                        // the catch like any thrown failure.
                        ErrorRecord error = (ErrorRecord)pipeline.Error.Read();
                        if (error != null)
                        {
                            throw error.Exception;
                        }
                    }
                    // The audit runs inside the try after the connect. If the audit fails, the
                    // mailbox is reported as an error even though it was connected.
                    AuditManager.AuditObject(mailbox, domainId, ActiveDirectoryConstants.ActionType.Update, iUser);
                    messages.Add(ADOperationValidator.ParseTortatiaMessage(mailbox.User, ActiveDirectoryConstants.ADOperation.Update));
                }
                catch (Exception ex)
                {
                    messages.Add(ADOperationValidator.ProcessException(ex, mailbox.User));
                }
            }
            // An empty list gives no messages and goes to the bulk call with an empty list; three
            // mailboxes give one bulk message over three entries.
            return messages.Count == 1 ? messages[0] : ADOperationValidator.ParseTortatiaMessageForBulkOperation("Mailboxes", messages, ActiveDirectoryConstants.ADOperation.BulkUpdate);
        }
    }
}
