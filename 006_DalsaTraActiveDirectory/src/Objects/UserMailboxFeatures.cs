/*
 * Maps two mailbox feature attributes of a user entry. MobileServices is a nullable int for
 * msExchOmaAdminWirelessEnable, and ProtocolSettings is an object array for protocolSettings. Each
 * setter reports the change by attribute name and passes true when the value is null or has no
 * value.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("User")]
    public class UserMailboxFeatures : EntryObject
    {
       private int? _mobileServices;

        [DirectoryProperty("msExchOmaAdminWirelessEnable")]
        public int? MobileServices
        {
            get { return _mobileServices; }
            set
            {
                _mobileServices = value;
                NotifyPropertyChanged("msExchOmaAdminWirelessEnable", (!(value.HasValue)));
            }
        }

        private object[] _protocolSettings;
        [DirectoryProperty("protocolSettings")]
        public object[] ProtocolSettings
        {
            get { return this._protocolSettings; }
            set
            {
                _protocolSettings = value;
                NotifyPropertyChanged("protocolSettings", value == null);
            }
        }
    }
}
