/*
 * Maps a user entry for mailbox delegation: objectGUID, sAMAccountName as the primary key, and
 * userPrincipalName. The setters with backing fields report each change by attribute name and flag
 * null values. DelegateTo and DelegateMailBoxRights report nothing, and DelegateMailBoxRights has
 * no directory attribute.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects.Audit
{
    [DirectoryType("User")]
    public class DelegateMailboxRights : EntryObject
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

        [DirectoryProperty("sAMAccountName", IsPrimaryKey = true)]
        public string DelegateTo { get; set; }

        public string DelegateMailBoxRights { get; set; }

        private string _userLogonName;
        [DirectoryProperty("userPrincipalName")]
        public string UserName
        {
            get { return _userLogonName; }
            set
            {
                _userLogonName = value;
                NotifyPropertyChanged("userPrincipalName", value == null);
            }
        }
    }
}
