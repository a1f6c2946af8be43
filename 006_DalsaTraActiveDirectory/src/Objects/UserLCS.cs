/*
 * Maps a user entry's msRTCSIP- attributes: three Nullable<bool> switches, one Nullable<int> and
 * three strings. Each setter stores the value and then calls NotifyPropertyChanged with the
 * attribute name and a flag that is true when the value is null or has no value. Property names
 * differ from their fields and attributes, for example EnalbeLOCForThisUser maps
 * msRTCSIP-UserEnabled, so check the attribute in the DirectoryProperty before changing one.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Live Communications Server settings of a user.
    /// </summary>
    [DirectoryType("User")]
    public class UserLCS : EntryObject
    {
        #region Properties
        private Nullable<bool> _enableLOC;
        private string _serverPool;
        private Nullable<bool> _enableFederation;
        private Nullable<bool> _enableRemoteUserAccess;
        private string _deviceURI;
        private string _remoteCallControlURI;
        /// <summary>
        /// msRTCSIP-ArchivingEnabled is held as Nullable&lt;int&gt;, not bool like the other
        /// switches, so any integer passes through unchecked.
        /// </summary>
        private Nullable<int> _archiveSettings;

        [DirectoryProperty("msRTCSIP-UserEnabled")]
        public Nullable<bool> EnalbeLOCForThisUser { get { return _enableLOC; } set { _enableLOC = value; NotifyPropertyChanged("msRTCSIP-UserEnabled", !value.HasValue); } }
        /// <summary>
        /// LOCServerPool maps msRTCSIP-PrimaryHomeServer; the string is stored as given, with no
        /// check of its form.
        /// </summary>
        [DirectoryProperty("msRTCSIP-PrimaryHomeServer")]
        public string LOCServerPool { get { return _serverPool; } set { _serverPool = value; NotifyPropertyChanged("msRTCSIP-PrimaryHomeServer", null == value); } }
        [DirectoryProperty("msRTCSIP-FederationEnabled")]
        public Nullable<bool> LOCEnableFederation { get { return _enableFederation; } set { _enableFederation = value; NotifyPropertyChanged("msRTCSIP-FederationEnabled", !value.HasValue); } }
        [DirectoryProperty("msRTCSIP-InternetAccessEnabled")]
        public Nullable<bool> LOCEnableRemoteUserAccess { get { return _enableRemoteUserAccess; } set { _enableRemoteUserAccess = value; NotifyPropertyChanged("msRTCSIP-InternetAccessEnabled", !value.HasValue); } }
        [DirectoryProperty("msRTCSIP-Line")]
        public string LOCDeviceURI { get { return _deviceURI; } set { _deviceURI = value; NotifyPropertyChanged("msRTCSIP-Line", null == value); } }
        [DirectoryProperty("msRTCSIP-LineServer")]
        public string LOCRemoteCallControlURI { get { return _remoteCallControlURI; } set { _remoteCallControlURI = value; NotifyPropertyChanged("msRTCSIP-LineServer", null == value); } }
        [DirectoryProperty("msRTCSIP-ArchivingEnabled")]
        public Nullable<int> LOCArchieveSettings { get { return _archiveSettings; } set { _archiveSettings = value; NotifyPropertyChanged("msRTCSIP-ArchivingEnabled", !value.HasValue); } }
        #endregion
    }
}
