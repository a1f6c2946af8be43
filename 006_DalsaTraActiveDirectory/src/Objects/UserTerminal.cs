/*
 * Holds the Terminal Services attributes of a directory user, with one backing field per
 * attribute. Every setter stores the value and then calls NotifyPropertyChanged with the attribute
 * name from its DirectoryProperty attribute. It also passes a flag that is true when the value was
 * cleared: null for the strings, no value for the Nullable<int> settings. That flag is the only
 * difference between the two kinds of setter.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Terminal Services settings of a user (Terminal Services Profile, Environment, Sessions and
    /// Remote control tabs).
    /// </summary>
    [DirectoryType("User")]
    public class UserTerminal : EntryObject
    {
        #region Properties
        /// <summary>
        /// The string fields keep paths, drives and program names exactly as given; the setters
        /// check neither format nor length.
        /// </summary>
        private string _userProfile;
        private string _homeFolderLocalDrive;
        private string _homeFolderConnectionPath;
        /// <summary>
        /// The Nullable&lt;int&gt; fields keep the raw integer values of the attributes, so a
        /// cleared value (null) stays distinct from zero.
        /// </summary>
        private Nullable<int> _allowLogon;
        private string _programToStart;
        private string _workDirectory;
        private Nullable<int> _connectClientDrives;
        private Nullable<int> _connectClientPrinters;
        private Nullable<int> _defaultToMainPrinter;
        private Nullable<int> _maxDisconnectTime;
        private Nullable<int> _maxConnectionTime;
        private Nullable<int> _idleTimeLimit;
        private Nullable<int> _brokenConnectionAction;
        private Nullable<int> _reconnectionAction;
        private Nullable<int> _enableRemoteControl;

        /// <summary>
        /// The name passed to NotifyPropertyChanged repeats the DirectoryProperty name by hand.
        /// Renaming one without the other makes the notification name a different attribute from
        /// the one the property maps to.
        /// </summary>
        [DirectoryProperty("msTSProfilePath")]
        public string UserProfile { get { return _userProfile; } set { _userProfile = value; NotifyPropertyChanged("msTSProfilePath", null == value); } }
        [DirectoryProperty("msTSHomeDrive")]
        public string HomeFolderLocalDriveForTerminal { get { return _homeFolderLocalDrive; } set { _homeFolderLocalDrive = value; NotifyPropertyChanged("msTSHomeDrive", null == value); } }
        [DirectoryProperty("msTSHomeDirectory")]
        public string HomeFolderConnectionPathForTerminal { get { return _homeFolderConnectionPath; } set { _homeFolderConnectionPath = value; NotifyPropertyChanged("msTSHomeDirectory", null == value); } }
        /// <summary>
        /// Setting null reports the attribute as cleared (second argument true). Setting 0 reports
        /// a value, since only HasValue is tested.
        /// </summary>
        [DirectoryProperty("msTSAllowLogon")]
        public Nullable<int> AllowLogonToTerminalServer { get { return _allowLogon; } set { _allowLogon = value; NotifyPropertyChanged("msTSAllowLogon", !value.HasValue); } }
        [DirectoryProperty("msTSInitialProgram")]
        public string ProgramToStartWhenLogon { get { return _programToStart; } set { _programToStart = value; NotifyPropertyChanged("msTSInitialProgram", null == value); } }
        [DirectoryProperty("msTSWorkDirectory")]
        public string TerminalServicesWorkDirectory { get { return _workDirectory; } set { _workDirectory = value; NotifyPropertyChanged("msTSWorkDirectory", null == value); } }
        [DirectoryProperty("msTSConnectClientDrives")]
        public Nullable<int> ConnectClientDrivesAtLogon { get { return _connectClientDrives; } set { _connectClientDrives = value; NotifyPropertyChanged("msTSConnectClientDrives", !value.HasValue); } }
        /// <summary>
        /// This property maps to msTSConnectPrinterDrives, not to an attribute with Printers in its
        /// name, and it notifies under that same name.
        /// </summary>
        [DirectoryProperty("msTSConnectPrinterDrives")]
        public Nullable<int> ConnectClientPrintersAtLogon { get { return _connectClientPrinters; } set { _connectClientPrinters = value; NotifyPropertyChanged("msTSConnectPrinterDrives", !value.HasValue); } }
        [DirectoryProperty("msTSDefaultToMainPrinter")]
        public Nullable<int> DefaultToMainPrinter { get { return _defaultToMainPrinter; } set { _defaultToMainPrinter = value; NotifyPropertyChanged("msTSDefaultToMainPrinter", !value.HasValue); } }
        /// <summary>
        /// The time limits are stored exactly as set; the setters do no unit conversion and no
        /// range check.
        /// </summary>
        [DirectoryProperty("msTSMaxDisconnectionTime")]
        public Nullable<int> MaxSessionDisconnectTime { get { return _maxDisconnectTime; } set { _maxDisconnectTime = value; NotifyPropertyChanged("msTSMaxDisconnectionTime", !value.HasValue); } }
        [DirectoryProperty("msTSMaxConnectionTime")]
        public Nullable<int> MaxSessionConnectionTime { get { return _maxConnectionTime; } set { _maxConnectionTime = value; NotifyPropertyChanged("msTSMaxConnectionTime", !value.HasValue); } }
        [DirectoryProperty("msTSMaxIdleTime")]
        public Nullable<int> IdleSessionTimeLimit { get { return _idleTimeLimit; } set { _idleTimeLimit = value; NotifyPropertyChanged("msTSMaxIdleTime", !value.HasValue); } }
        /// <summary>
        /// The action settings are plain integers here; nothing in this class limits which values
        /// may be set.
        /// </summary>
        [DirectoryProperty("msTSBrokenConnectionAction")]
        public Nullable<int> BrokenConnectionAction { get { return _brokenConnectionAction; } set { _brokenConnectionAction = value; NotifyPropertyChanged("msTSBrokenConnectionAction", !value.HasValue); } }
        [DirectoryProperty("msTSReconnectionAction")]
        public Nullable<int> ReconnectionAction { get { return _reconnectionAction; } set { _reconnectionAction = value; NotifyPropertyChanged("msTSReconnectionAction", !value.HasValue); } }
        [DirectoryProperty("msTSRemoteControl")]
        public Nullable<int> EnableRemoteControl { get { return _enableRemoteControl; } set { _enableRemoteControl = value; NotifyPropertyChanged("msTSRemoteControl", !value.HasValue); } }
        #endregion
    }
}
