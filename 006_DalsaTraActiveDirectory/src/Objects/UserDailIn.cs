/*
 * Maps a user's dial-in and RADIUS settings onto directory attributes; the class is tagged for the
 * User directory type. Each property carries a DirectoryProperty attribute that names the
 * directory attribute it stands for. Every setter stores the value and then calls
 * NotifyPropertyChanged with that attribute name. It also passes a flag that is true when the new
 * value is null or has no value, so the inherited notification learns both which attribute changed
 * and whether it was emptied.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("User")]
    public class UserDailIn : EntryObject
    {

        #region Properties
        /// <summary>
        /// Nullable fields let "not set" be told apart from false or zero.
        /// </summary>
        private Nullable<bool> _dailinPermission;
        private Nullable<int> _remoteAccPermCallBack;
        private string _remoteAccPermAlwaysCallBackTo;
        private string _verifyCallerId;
        private Nullable<int> _staticIPAddress;
        private string _staticRouterIPAddress;
        private string _savedFramedRoute;
        private string _staticIpv6prefix;
        private string _staticIpv6InterfaceId;
        private object[] _framedIpv6Route;

        /// <summary>
        /// Setting DailinPermission = null sends ("msNPAllowDialin", true), while setting false
        /// sends ("msNPAllowDialin", false).
        /// </summary>
        [DirectoryProperty("msNPAllowDialin")]
        public Nullable<bool> DailinPermission { get { return _dailinPermission; } set { _dailinPermission = value; NotifyPropertyChanged("msNPAllowDialin", !value.HasValue); } }
        /// <summary>
        /// The name string passed to NotifyPropertyChanged repeats the one in DirectoryProperty;
        /// both must be changed together or they will disagree.
        /// </summary>
        [DirectoryProperty("msRADIUSServiceType")]
        public Nullable<int> RemoteAccessPermForCallBack { get { return _remoteAccPermCallBack; } set { _remoteAccPermCallBack = value; NotifyPropertyChanged("msRADIUSServiceType", !value.HasValue); } }
        [DirectoryProperty("msRADIUSCallbackNumber")]
        public string RemoteAccessPermForAlwaysCallBackTo { get { return _remoteAccPermAlwaysCallBackTo; } set { _remoteAccPermAlwaysCallBackTo = value; NotifyPropertyChanged("msRADIUSCallbackNumber", null == value); } }
        [DirectoryProperty("msNPCallingStationID")]
        public string VerifyCallerId { get { return _verifyCallerId; } set { _verifyCallerId = value; NotifyPropertyChanged("msNPCallingStationID", null == value); } }
        /// <summary>
        /// The address is held as an int, not as dotted text.
        /// </summary>
        [DirectoryProperty("msRADIUSFramedIPAddress")]
        public Nullable<int> StaticIPAddress { get { return _staticIPAddress; } set { _staticIPAddress = value; NotifyPropertyChanged("msRADIUSFramedIPAddress", !value.HasValue); } }
        [DirectoryProperty("msRADIUSFramedRoute")]
        public string StaticRouterIPAddress { get { return _staticRouterIPAddress; } set { _staticRouterIPAddress = value; NotifyPropertyChanged("msRADIUSFramedRoute", null == value); } }
        [DirectoryProperty("msRASSavedFramedRoute")]
        public string SavedFramedRoute { get { return _savedFramedRoute; } set { _savedFramedRoute = value; NotifyPropertyChanged("msRASSavedFramedRoute", null == value); } }
        [DirectoryProperty("msRADIUS-FramedIpv6Prefix")]
        public string StaticIpv6Prefix { get { return _staticIpv6prefix; } set { _staticIpv6prefix = value; NotifyPropertyChanged("msRADIUS-FramedIpv6Prefix", null == value); } }
        [DirectoryProperty("msRADIUS-FramedInterfaceId")]
        public string StaticIpv6InterfaceId { get { return _staticIpv6InterfaceId; } set { _staticIpv6InterfaceId = value; NotifyPropertyChanged("msRADIUS-FramedInterfaceId", null == value); } }
        /// <summary>
        /// Held as object[]; like the string properties, a null array sends the flag as true.
        /// </summary>
        [DirectoryProperty("msRADIUS-FramedIpv6Route")]
        public object[] StaticIpv6Route { get { return _framedIpv6Route; } set { _framedIpv6Route = value; NotifyPropertyChanged("msRADIUS-FramedIpv6Route", null == value); } }
        #endregion

    }
}
