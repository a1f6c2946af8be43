using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Account tab of a user. The four flags are not attributes of their own (they are bits of
    /// userAccountControl, pwdLastSet and the security descriptor), so they carry no mapping.
    /// </summary>
    [DirectoryType("User")]
    public class UserAccount : EntryObject
    {
        #region Properties
        private string _logonRestriction;
        private DateTime _accountExpireDate;
        private Nullable<long> _setAccountNeverExpire;

        [DirectoryProperty("userWorkstations")]
        public string LogonRestriction { get { return _logonRestriction; } set { _logonRestriction = value; NotifyPropertyChanged("userWorkstations", null == value); } }
        [DirectoryProperty("accountExpires")]
        public DateTime AccountExpireDate { get { return _accountExpireDate; } set { _accountExpireDate = value; NotifyPropertyChanged("accountExpires", false); } }
        /// <summary>
        /// The accountExpires value given instead of a date: 0 means the account never expires.
        /// </summary>
        public Nullable<long> SetAccountNeverExpire { get { return _setAccountNeverExpire; } set { _setAccountNeverExpire = value; NotifyPropertyChanged("accountExpires", !value.HasValue); } }

        public bool PasswordNeverExpires { get; set; }
        public bool DisableAccount { get; set; }
        public bool UserCannotChangePassword { get; set; }
        public bool MustChangePasswordNextLogon { get; set; }
        #endregion
    }
}
