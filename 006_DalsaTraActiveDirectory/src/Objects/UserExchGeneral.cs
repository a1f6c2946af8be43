using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A user's Exchange mailbox: where it is homed, its alias and the address lists showing it.
    /// </summary>
    [DirectoryType("user")]
    public class UserExchGeneral : EntryObject
    {
        private string _mailboxStore;
        /// <summary>
        /// DN of the mailbox store (database).
        /// </summary>
        [DirectoryProperty("homeMDB")]
        public string MailboxStore
        {
            get { return _mailboxStore; }
            set
            {
                _mailboxStore = value;
                NotifyPropertyChanged("homeMDB", value == null);
            }
        }

        private string _mailboxServer;
        /// <summary>
        /// The Exchange server of the mailbox, as its legacyExchangeDN.
        /// </summary>
        [DirectoryProperty("msExchHomeServerName")]
        public string MailboxServer
        {
            get { return _mailboxServer; }
            set
            {
                _mailboxServer = value;
                NotifyPropertyChanged("msExchHomeServerName", value == null);
            }
        }

        private string _mailAlias;
        [DirectoryProperty("mailNickname")]
        public string MailAlias
        {
            get { return _mailAlias; }
            set
            {
                _mailAlias = value;
                NotifyPropertyChanged("mailNickname", value == null);
            }
        }

        private object[] _showInAddressBook;
        /// <summary>
        /// DNs of the address lists that show the mailbox.
        /// </summary>
        [DirectoryProperty("showInAddressBook")]
        public object[] ShowInAddressBook
        {
            get { return _showInAddressBook; }
            set
            {
                _showInAddressBook = value;
                NotifyPropertyChanged("showInAddressBook", value == null);
            }
        }
    }
}
