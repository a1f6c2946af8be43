/*
 * Carries the phone and note attributes of a contact entry. Every setter stores the value, then
 * calls NotifyPropertyChanged with the directory attribute name. The second argument is true
 * exactly when the new value is null.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("contact")]
    public class ContactPhone : EntryObject
    {
        private string _homePhone;
        [DirectoryProperty("homePhone")]
        public string HomePhone
        {
            get { return this._homePhone; }
            set
            {
                this._homePhone = value;
                NotifyPropertyChanged("homePhone", value == null);
            }
        }

        private string _pager;
        [DirectoryProperty("pager")]
        public string Pager
        {
            get { return this._pager; }
            set
            {
                this._pager = value;
                NotifyPropertyChanged("pager", value == null);
            }
        }
        private string _mobile;
        [DirectoryProperty("mobile")]
        public string Mobile
        {
            get { return this._mobile; }
            set
            {
                this._mobile = value;
                NotifyPropertyChanged("mobile", value == null);
            }
        }

        /// <summary>
        /// Fax is stored in the facsimileTelephoneNumber attribute, so code that reads or filters
        /// the directory must use that name rather than the property name.
        /// </summary>
        private string _fax;
        [DirectoryProperty("facsimileTelephoneNumber")]
        public string Fax
        {
            get { return this._fax; }
            set
            {
                this._fax = value;
                NotifyPropertyChanged("facsimileTelephoneNumber", value == null);
            }
        }

        private string _ipPhone;
        [DirectoryProperty("ipPhone")]
        public string IPPhone
        {
            get { return this._ipPhone; }
            set
            {
                this._ipPhone = value;
                NotifyPropertyChanged("ipPhone", value == null);
            }
        }
        private string _notes;
        /// <summary>
        /// Notes maps to the info attribute, not to an attribute named after the property.
        /// </summary>
        [DirectoryProperty("info")]
        public string Notes
        {
            get { return this._notes; }
            set
            {
                this._notes = value;
                NotifyPropertyChanged("info", value == null);
            }
        }
    }
}
