/*
 * Holds an address list entry's three string attributes. Each setter assigns its backing field
 * before calling NotifyPropertyChanged with the attribute name and a flag that is true when the
 * value is null, so anything reading the property during that call already sees the new value.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// An Exchange address list: the recipients its LDAP filter finds.
    /// </summary>
    [DirectoryType("addressBookContainer")]
    public class ExchAddressList : EntryObject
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

        private string _displayName;
        [DirectoryProperty("displayName")]
        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                _displayName = value;
                NotifyPropertyChanged("displayName", value == null);
            }
        }

        /// <summary>
        /// Kept as the purportedSearch attribute; the filter text is stored exactly as given and is
        /// never parsed or checked here.
        /// </summary>
        private string _filter;
        [DirectoryProperty("purportedSearch")]
        public string Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                NotifyPropertyChanged("purportedSearch", value == null);
            }
        }
    }
}
