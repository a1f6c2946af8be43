/*
 * Maps a store policy entry: the name is a nullable string, but the three limits are plain ints.
 * Their setters therefore always pass false as the flag to NotifyPropertyChanged, so a limit can
 * never be reported as cleared, and an unset limit reads as 0.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// An Exchange mailbox store policy: the storage limits (KB) it gives the mailboxes of its stores.
    /// </summary>
    [DirectoryType("msExchPrivateMDBPolicy")]
    public class ExchMailboxPolicy : EntryObject
    {
        private string _name;
        [DirectoryProperty("cn")]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                NotifyPropertyChanged("cn", value == null);
            }
        }

        /// <summary>
        /// UserMailboxSettings maps these same three attributes as Nullable&lt;int&gt;; copying one
        /// of its values here needs .Value or a default, because an int field cannot hold null.
        /// </summary>
        private int _warningStorageLimit;
        [DirectoryProperty("mDBStorageQuota")]
        public int WarningStorageLimit
        {
            get { return _warningStorageLimit; }
            set
            {
                _warningStorageLimit = value;
                NotifyPropertyChanged("mDBStorageQuota", false);
            }
        }

        private int _sendingStorageLimit;
        [DirectoryProperty("mDBOverQuotaLimit")]
        public int SendingStorageLimit
        {
            get { return _sendingStorageLimit; }
            set
            {
                _sendingStorageLimit = value;
                NotifyPropertyChanged("mDBOverQuotaLimit", false);
            }
        }

        private int _sendingReceiveStorageLimit;
        [DirectoryProperty("mDBOverHardQuotaLimit")]
        public int SendingReceiveStorageLimit
        {
            get { return _sendingReceiveStorageLimit; }
            set
            {
                _sendingReceiveStorageLimit = value;
                NotifyPropertyChanged("mDBOverHardQuotaLimit", false);
            }
        }
    }
}
