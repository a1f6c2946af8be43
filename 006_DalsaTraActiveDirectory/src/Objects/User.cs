using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A user of the directory, with its Exchange parts mapped from the same object.
    /// </summary>
    [DirectoryType("user")]
    public class User : EntryObject
    {
        private Guid _guid;
        [DirectoryProperty("objectGUID", true)]
        public Guid Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                NotifyPropertyChanged("objectGUID", false);
            }
        }

        private string _userName;
        /// <summary>
        /// The pre-Windows 2000 logon name.
        /// </summary>
        [DirectoryProperty("sAMAccountName")]
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                NotifyPropertyChanged("sAMAccountName", value == null);
            }
        }

        private string _userLogonName;
        /// <summary>
        /// The logon name, user@domain.
        /// </summary>
        [DirectoryProperty("userPrincipalName")]
        public string UserLogonName
        {
            get { return _userLogonName; }
            set
            {
                _userLogonName = value;
                NotifyPropertyChanged("userPrincipalName", value == null);
            }
        }

        /// <summary>
        /// The mailbox rights to delegate: Exchange's access right names (FullAccess, SendAs ...).
        /// </summary>
        public string MailBoxRights { get; set; }

        [EntryCollectionProperty]
        public UserExchGeneral ExchGeneral { get; set; }

        [EntryCollectionProperty]
        public UserExchCustAttributes UserExchCustAttributes { get; set; }
    }
}
