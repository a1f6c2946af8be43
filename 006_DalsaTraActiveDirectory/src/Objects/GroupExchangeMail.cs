/*
 * Maps the Exchange attributes of a group entry to properties whose setters store the value and
 * then call NotifyPropertyChanged with the attribute name and a flag. The flag is true when the
 * value is null, or, for the Nullable<bool> properties, when it has no value. Several attributes
 * match those on UserExchGeneral and UserExchMailFlowSettings, but here delivContLength is held as
 * a string rather than a Nullable<int>.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Exchange settings of a mail-enabled group.
    /// </summary>
    [DirectoryType("group")]
    public class GroupExchangeMail : EntryObject
    {
        #region Properties
        private string _mailAlias;
        private string _displayNamePrintable;
        private string _externalMail;
        /// <summary>
        /// The multi-valued attributes proxyAddresses, authOrig and unauthOrig are held as
        /// object[]; a null array sets the flag, while an empty array does not.
        /// </summary>
        private object[] _proxyAddress;
        private string _mailboxStore;
        private string _mailServer;
        /// <summary>
        /// Nullable&lt;bool&gt; keeps three states: true, false and no value, and only no value
        /// sets the flag.
        /// </summary>
        private Nullable<bool> _hideFromExchAddrList;
        /// <summary>
        /// Held as a string, unlike the Nullable&lt;int&gt; on UserExchMailFlowSettings; any text
        /// is stored unchecked, and only null sets the flag.
        /// </summary>
        private string _receivingMessageSize;
        private Nullable<bool> _acceptMsgsFromAuthUsersOnly;
        /// <summary>
        /// authOrig and unauthOrig are separate attributes with separate setters, so nothing here
        /// stops both lists from being filled at once.
        /// </summary>
        private object[] _acceptMsgsOnlyFrom;
        private object[] _acceptMsgsExceptFrom;

        [DirectoryProperty("mailNickname")]
        public string MailAlias { get { return _mailAlias; } set { _mailAlias = value; NotifyPropertyChanged("mailNickname", null == value); } }
        [DirectoryProperty("displayNamePrintable")]
        public string DisplayNamePrintable { get { return _displayNamePrintable; } set { _displayNamePrintable = value; NotifyPropertyChanged("displayNamePrintable", null == value); } }
        [DirectoryProperty("targetAddress")]
        public string ExternalMail { get { return _externalMail; } set { _externalMail = value; NotifyPropertyChanged("targetAddress", null == value); } }
        [DirectoryProperty("proxyAddresses")]
        public object[] ProxyAddress { get { return _proxyAddress; } set { _proxyAddress = value; NotifyPropertyChanged("proxyAddresses", null == value); } }
        [DirectoryProperty("homeMDB")]
        public string MailboxStore { get { return _mailboxStore; } set { _mailboxStore = value; NotifyPropertyChanged("homeMDB", null == value); } }
        [DirectoryProperty("msExchHomeServerName")]
        public string MailServer { get { return _mailServer; } set { _mailServer = value; NotifyPropertyChanged("msExchHomeServerName", null == value); } }
        [DirectoryProperty("msExchHideFromAddressLists")]
        public Nullable<bool> HideFromExchAddrList { get { return _hideFromExchAddrList; } set { _hideFromExchAddrList = value; NotifyPropertyChanged("msExchHideFromAddressLists", !value.HasValue); } }
        [DirectoryProperty("delivContLength")]
        public string ReceivingMessageSize { get { return _receivingMessageSize; } set { _receivingMessageSize = value; NotifyPropertyChanged("delivContLength", null == value); } }
        [DirectoryProperty("msExchRequireAuthToSendTo")]
        public Nullable<bool> AcceptMsgsFromAuthUsersOnly { get { return _acceptMsgsFromAuthUsersOnly; } set { _acceptMsgsFromAuthUsersOnly = value; NotifyPropertyChanged("msExchRequireAuthToSendTo", !value.HasValue); } }
        [DirectoryProperty("authOrig")]
        public object[] AcceptMsgsOnlyFrom { get { return _acceptMsgsOnlyFrom; } set { _acceptMsgsOnlyFrom = value; NotifyPropertyChanged("authOrig", null == value); } }
        [DirectoryProperty("unauthOrig")]
        public object[] AcceptMsgsExceptFrom { get { return _acceptMsgsExceptFrom; } set { _acceptMsgsExceptFrom = value; NotifyPropertyChanged("unauthOrig", null == value); } }
        #endregion
    }
}
