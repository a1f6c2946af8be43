/*
 * Maps a user's telephone, office, notes and alternate contact attributes to string properties,
 * each tagged with the directory attribute it stands for. Every setter stores the value in its
 * backing field, then calls NotifyPropertyChanged with that same attribute name and a flag that is
 * true only when the new value is null. Each change is passed on to the inherited EntryObject this
 * way. Getters just return the field, with no directory access.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// User Telephone Object class
    /// </summary>
    [DirectoryType("User")]
    public class UserTelephones : EntryObject
    {
        /// <summary>
        /// Backing fields hold the last value set and start as null; nothing in this class reads
        /// them from the directory.
        /// </summary>
        private string _homePhoneNumber;
        private string _pagerNumber;
        private string _mobileNumber;
        private string _faxNumber;
        private string _ipPhoneNumber;
        private string _notes;
        private string _telephoneNumber;
        private string _otherMobile;
        private string _otherPager;
        private string _otherFax;
        private string _otherIpPhone;
        private string _otherHomePhone;
        private string _office;
        private string _otherTelephone;
        private string _otherMail;

        /// <summary>
        /// HomePhoneNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("homePhone")]
        public string HomePhoneNumber
        {
            get { return _homePhoneNumber; }
            set
            {
                _homePhoneNumber = value;
                // The string passed must match the DirectoryProperty name above; a mismatch would
                // report the change under a different attribute.
                NotifyPropertyChanged("homePhone", null == value);
            }
        }
        /// <summary>
        /// PagerNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("pager")]
        public string PagerNumber
        {
            get { return _pagerNumber; }
            set
            {
                _pagerNumber = value;
                // The flag tests for null only: assigning an empty string reports false, while
                // assigning null reports true.
                NotifyPropertyChanged("pager", null == value);
            }
        }
        /// <summary>
        /// MobileNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("mobile")]
        public string MobileNumber
        {
            get { return _mobileNumber; }
            set
            {
                _mobileNumber = value;
                // The notification fires on every assignment, even when the value equals the one
                // already stored.
                NotifyPropertyChanged("mobile", null == value);
            }
        }
        /// <summary>
        /// FaxNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("facsimileTelephoneNumber")]
        public string FaxNumber
        {
            get { return _faxNumber; }
            set
            {
                _faxNumber = value;
                // Here the attribute name differs from the property name, facsimileTelephoneNumber
                // for FaxNumber, so renaming either one means keeping the two strings in step.
                NotifyPropertyChanged("facsimileTelephoneNumber", null == value);
            }
        }
        /// <summary>
        /// IPPhoneNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("ipPhone")]
        public string IPPhoneNumber
        {
            get { return _ipPhoneNumber; }
            set
            {
                _ipPhoneNumber = value;
                NotifyPropertyChanged("ipPhone", null == value);
            }
        }
        /// <summary>
        /// Notes of the UserTelephone
        /// </summary>
        [DirectoryProperty("info")]
        public string Notes
        {
            get { return _notes; }
            set
            {
                _notes = value;
                // Notes is stored under the info attribute, not under an attribute named for
                // notes.
                NotifyPropertyChanged("info", null == value);
            }
        }

        /// <summary>
        /// TelephoneNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("telephoneNumber")]
        public string TelephoneNumber
        {
            get { return _telephoneNumber; }
            set
            {
                _telephoneNumber = value;
                // TelephoneNumber and OtherTelephoneNumber map to separate attributes,
                // telephoneNumber and otherTelephone, and are notified independently.
                NotifyPropertyChanged("telephoneNumber", null == value);
            }
        }
        /// <summary>
        /// OtherMobile of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherMobile")]
        public string OtherMobile
        {
            get { return _otherMobile; }
            set
            {
                _otherMobile = value;
                // Each other-prefixed setter behaves like its counterpart: it stores the value,
                // then notifies with the same null test.
                NotifyPropertyChanged("otherMobile", null == value);
            }
        }
        /// <summary>
        /// OtherPager of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherPager")]
        public string OtherPager
        {
            get { return _otherPager; }
            set
            {
                _otherPager = value;
                NotifyPropertyChanged("otherPager", null == value);
            }
        }
        /// <summary>
        /// OtherFax of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherFacsimileTelephoneNumber")]
        public string OtherFax
        {
            get { return _otherFax; }
            set
            {
                _otherFax = value;
                // OtherFax maps to otherFacsimileTelephoneNumber, which is FaxNumber's attribute
                // name with an other prefix.
                NotifyPropertyChanged("otherFacsimileTelephoneNumber", null == value);
            }
        }
        /// <summary>
        /// OtherIPPhone of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherIpPhone")]
        public string OtherIPPhone
        {
            get { return _otherIpPhone; }
            set
            {
                _otherIpPhone = value;
                NotifyPropertyChanged("otherIpPhone", null == value);
            }
        }
        /// <summary>
        /// OtherHomePhone of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherHomePhone")]
        public string OtherHomePhone
        {
            get { return _otherHomePhone; }
            set
            {
                _otherHomePhone = value;
                NotifyPropertyChanged("otherHomePhone", null == value);
            }
        }
        /// <summary>
        /// Office of the UserTelephone
        /// </summary>
        [DirectoryProperty("physicalDeliveryOfficeName")]
        public string Office
        {
            get { return _office; }
            set
            {
                _office = value;
                // Office is written under physicalDeliveryOfficeName; the property name alone does
                // not show the attribute.
                NotifyPropertyChanged("physicalDeliveryOfficeName", null == value);
            }
        }
        /// <summary>
        /// OtherTelephoneNumber of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherTelephone")]
        public string OtherTelephoneNumber
        {
            get { return _otherTelephone; }
            set
            {
                _otherTelephone = value;
                NotifyPropertyChanged("otherTelephone", null == value);
            }
        }
        /// <summary>
        /// OtherEmail of the UserTelephone
        /// </summary>
        [DirectoryProperty("otherMailbox")]
        public string OtherEmail
        {
            get { return _otherMail; }
            set
            {
                _otherMail = value;
                // OtherEmail reports its change under otherMailbox, matching its
                // DirectoryProperty, while its backing field is named _otherMail.
                NotifyPropertyChanged("otherMailbox", null == value);
            }
        }
    }
}
