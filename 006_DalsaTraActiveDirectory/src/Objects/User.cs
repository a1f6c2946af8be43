using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A user account with the settings of each of its tabs as sub-objects, mapped from the same
    /// directory entry.
    /// </summary>
    [DirectoryType("User")]
    public class User : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _userName;

        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("sAMAccountName")]
        public string UserName { get { return _userName; } set { _userName = value; NotifyPropertyChanged("sAMAccountName", null == value); } }
        [EntryCollectionProperty]
        public UserMailboxFeatures MailboxFeatures { get; set; }
        #endregion
    }
}
