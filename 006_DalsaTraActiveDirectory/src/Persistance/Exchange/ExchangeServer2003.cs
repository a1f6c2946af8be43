/*
 * Carries out mailbox operations against Exchange 2003 directly on the user's directory entry.
 * Creating a mailbox writes Exchange attributes to the user and commits them. Deleting, delegating
 * and moving go through the CDOEXM interfaces of the entry's native ADSI object. Every method
 * returns "Success" or the message of the exception it caught, so callers compare strings rather
 * than catch exceptions.
 */
using System;
using System.DirectoryServices;
using ActiveDs;
using CDOEXM;
using DalsaTra.ActiveDirectory.Objects;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    /// <summary>
    /// Exchange 2003: a mailbox is created by its attributes on the user (the Recipient Update
    /// Service completes it), and deleted, moved and delegated through CDOEXM on the user's ADSI
    /// object. Exchange 2003 has no management shell.
    /// </summary>
    public class ExchangeServer2003 : IExchangeServer
    {
        /// <summary>
        /// The operations that need a management shell return this text rather than throwing.
        /// </summary>
        private const string NoShell = "Exchange 2003 has no Exchange Management Shell for this operation";

        /// <summary>
        /// parms is read at index 1 (home server name) and index 3 (mail nickname), so it needs at
        /// least four entries; a shorter array throws, and the catch returns that message.
        /// </summary>
        public string CreateMailBox(DirectoryEntry userEntry, string[] parms, DirectoryEntry storeEntry, object[] showInAddressBook)
        {
            try
            {
                userEntry.Properties["homeMDB"].Value = storeEntry.Properties["distinguishedName"].Value;
                userEntry.Properties["msExchHomeServerName"].Value = parms[1];
                userEntry.Properties["mailNickname"].Value = parms[3];
                // When showInAddressBook is null, the entry's existing value for that attribute is
                // left untouched.
                if (showInAddressBook != null)
                {
                    userEntry.Properties["showInAddressBook"].Value = showInAddressBook;
                }
                // Nothing reaches the directory until this commit, so an exception in an earlier
                // step writes none of the three attributes.
                userEntry.CommitChanges();
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string DeleteMailBox(DirectoryEntry userEntry)
        {
            try
            {
                ((IMailboxStore)userEntry.NativeObject).DeleteMailbox();
                userEntry.CommitChanges();
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string DelegateMailBox(DirectoryEntry userEntry, string delegateUser, int permission, string friendlyDomain, string mailBoxRights)
        {
            try
            {
                IExchangeMailbox mailbox = (IExchangeMailbox)userEntry.NativeObject;
                SecurityDescriptor rights = (SecurityDescriptor)mailbox.MailboxRights;
                AccessControlList acl = (AccessControlList)rights.DiscretionaryAcl;
                AccessControlEntry ace = new AccessControlEntryClass();
                // Only the first label of friendlyDomain is used: "sales.local" with user "jdoe"
                // gives the trustee "sales\jdoe".
                ace.Trustee = friendlyDomain.Split('.')[0] + "\\" + delegateUser;
                ace.AccessMask = permission;
                ace.AceType = (int)ADS_ACETYPE_ENUM.ADS_ACETYPE_ACCESS_ALLOWED;
                ace.AceFlags = (int)ADS_ACEFLAG_ENUM.ADS_ACEFLAG_INHERIT_ACE;
                // The ACE goes into the DACL, and the DACL and descriptor are then assigned back
                // to the mailbox before CommitChanges writes the entry.
                acl.AddAce(ace);
                rights.DiscretionaryAcl = acl;
                mailbox.MailboxRights = rights;
                userEntry.CommitChanges();
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string MoveMailBox(DirectoryEntry userEntry, string mailboxStore)
        {
            try
            {
                ((IMailboxStore)userEntry.NativeObject).MoveMailbox("LDAP://" + mailboxStore);
                return "Success";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string SetExchDCForcefully(int domainId, string preferredServer)
        {
            return NoShell;
        }

        public string CreateQueryBasedGroup(ExchQueryBasedGroup queryBasedGroup)
        {
            return NoShell;
        }
    }
}
