/*
 * Maps a user entry's mailbox location, alias and address list attributes. Each setter stores the
 * value, then calls NotifyPropertyChanged with the attribute name and a flag that is true when the
 * value is null or, for the Nullable<bool>, has no value. It shares homeMDB, msExchHomeServerName,
 * mailNickname, targetAddress and displayNamePrintable with GroupExchangeMail, under different
 * property names for some.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Exchange General tab of a user: the mailbox and how it shows in the address lists.
    /// </summary>
    [DirectoryType("user")]
    public class UserExchGeneral : EntryObject
    {
        #region Properties
        private string _mailboxServer;
        private string _mailboxStore;
        private string _mailAlias;
        private string _externalEMailId;
        private string _simpleDisplayName;
        private Nullable<bool> _hideFromExchAddrList;
        /// <summary>
        /// showInAddressBook is multi-valued, so it is held as object[]; a null array sets the
        /// flag, an empty one does not.
        /// </summary>
        private object[] _showInAddressBook;

        [DirectoryProperty("msExchHomeServerName")]
        public string MailboxServer { get { return _mailboxServer; } set { _mailboxServer = value; NotifyPropertyChanged("msExchHomeServerName", null == value); } }
        [DirectoryProperty("homeMDB")]
        public string MailboxStore { get { return _mailboxStore; } set { _mailboxStore = value; NotifyPropertyChanged("homeMDB", null == value); } }
        [DirectoryProperty("mailNickname")]
        public string MailAlias { get { return _mailAlias; } set { _mailAlias = value; NotifyPropertyChanged("mailNickname", null == value); } }
        [DirectoryProperty("targetAddress")]
        public string ExternalEMailId { get { return _externalEMailId; } set { _externalEMailId = value; NotifyPropertyChanged("targetAddress", null == value); } }
        [DirectoryProperty("displayNamePrintable")]
        public string SimpleDisplayName { get { return _simpleDisplayName; } set { _simpleDisplayName = value; NotifyPropertyChanged("displayNamePrintable", null == value); } }
        /// <summary>
        /// Only no value sets the flag; true and false are both real settings that pass a false
        /// flag.
        /// </summary>
        [DirectoryProperty("msExchHideFromAddressLists")]
        public Nullable<bool> HideFromExchAddrList { get { return _hideFromExchAddrList; } set { _hideFromExchAddrList = value; NotifyPropertyChanged("msExchHideFromAddressLists", !value.HasValue); } }
        [DirectoryProperty("showInAddressBook")]
        public object[] ShowInAddressBook { get { return _showInAddressBook; } set { _showInAddressBook = value; NotifyPropertyChanged("showInAddressBook", null == value); } }
        #endregion
    }
}
