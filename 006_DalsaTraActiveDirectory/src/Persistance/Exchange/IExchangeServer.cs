using System.DirectoryServices;
using DalsaTra.ActiveDirectory.Objects;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// The mailbox operations of one Exchange version; each returns "Success" or the error's text.
    /// </summary>
    public interface IExchangeServer
    {
        /// <summary>
        /// Creates the user's mailbox in the store; parms are store, server, friendly domain name and
        /// alias.
        /// </summary>
        string CreateMailBox(DirectoryEntry userEntry, string[] parms, DirectoryEntry storeEntry, object[] showInAddressBook);

        string DeleteMailBox(DirectoryEntry userEntry);

        /// <summary>
        /// Gives the user (sAMAccountName in the friendly domain) rights on the mailbox: the access mask
        /// permission (Exchange 2003), the rights named in mailBoxRights (2007 and later).
        /// </summary>
        string DelegateMailBox(DirectoryEntry userEntry, string delegateUser, int permission, string friendlyDomain, string mailBoxRights);

        /// <summary>
        /// Moves the mailbox to the store of the DN.
        /// </summary>
        string MoveMailBox(DirectoryEntry userEntry, string mailboxStore);

        /// <summary>
        /// Makes Exchange use the domain controller.
        /// </summary>
        string SetExchDCForcefully(int domainId, string preferredServer);

        string CreateQueryBasedGroup(ExchQueryBasedGroup queryBasedGroup);
    }
}
