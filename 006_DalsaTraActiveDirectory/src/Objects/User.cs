/*
 * Gathers a user entry's own attributes and fifteen tab objects in one class. The scalar
 * properties follow the common pattern: the setter stores the value, then calls
 * NotifyPropertyChanged with the attribute name and a flag that is true when the value is null.
 * The tab properties are plain auto-properties marked EntryCollectionProperty, so assigning one
 * reports no change on the user; changes are tracked only by each tab object's own setters.
 * Password and the request fields carry no directory attribute and never call
 * NotifyPropertyChanged.
 */
using System;
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A user account with the settings of each of its tabs as sub-objects, mapped from the same
    /// directory entry. DomainId, ContainerGuid and the schedule fields belong to the request, not
    /// to the directory.
    /// </summary>
    [DirectoryType("user")]
    public class User : EntryObject
    {
        #region Properties
        private Guid _guid;
        private string _userName;
        private string _userLogonName;
        private string _firstName;
        private string _middleName;
        private string _lastName;
        private string _displayName;
        private string _description;
        private string _email;
        private string _webPage;
        private string _employeeID;
        private string _employeeNumber;
        private string _employeeType;
        /// <summary>
        /// Held as object[] because memberOf is multi-valued; a null array sets the flag, an empty
        /// array does not.
        /// </summary>
        private object[] _groups;
        /// <summary>
        /// Raw bytes of thumbnailPhoto. The setter keeps the caller's array by reference, so later
        /// edits to that array show through without a new NotifyPropertyChanged call.
        /// </summary>
        private byte[] _profileImage;

        /// <summary>
        /// objectguid and memberOf are the only attributes here given a second DirectoryProperty
        /// argument of true. The Guid setter always passes false, since a Guid cannot be null.
        /// </summary>
        [DirectoryProperty("objectguid", true)]
        public Guid Guid { get { return _guid; } set { _guid = value; NotifyPropertyChanged("objectguid", false); } }
        [DirectoryProperty("sAMAccountName")]
        public string UserName { get { return _userName; } set { _userName = value; NotifyPropertyChanged("sAMAccountName", null == value); } }
        [DirectoryProperty("userPrincipalName")]
        public string UserLogonName { get { return _userLogonName; } set { _userLogonName = value; NotifyPropertyChanged("userPrincipalName", null == value); } }
        [DirectoryProperty("givenName")]
        public string FirstName { get { return _firstName; } set { _firstName = value; NotifyPropertyChanged("givenName", null == value); } }
        [DirectoryProperty("middleName")]
        public string MiddleName { get { return _middleName; } set { _middleName = value; NotifyPropertyChanged("middleName", null == value); } }
        [DirectoryProperty("sn")]
        public string LastName { get { return _lastName; } set { _lastName = value; NotifyPropertyChanged("sn", null == value); } }
        [DirectoryProperty("displayName")]
        public string DisplayName { get { return _displayName; } set { _displayName = value; NotifyPropertyChanged("displayName", null == value); } }
        [DirectoryProperty("description")]
        public string Description { get { return _description; } set { _description = value; NotifyPropertyChanged("description", null == value); } }
        [DirectoryProperty("mail")]
        public string Email { get { return _email; } set { _email = value; NotifyPropertyChanged("mail", null == value); } }
        [DirectoryProperty("wWWHomePage")]
        public string WebPage { get { return _webPage; } set { _webPage = value; NotifyPropertyChanged("wWWHomePage", null == value); } }
        [DirectoryProperty("employeeID")]
        public string EmployeeID { get { return _employeeID; } set { _employeeID = value; NotifyPropertyChanged("employeeID", null == value); } }
        [DirectoryProperty("employeeNumber")]
        public string EmployeeNumber { get { return _employeeNumber; } set { _employeeNumber = value; NotifyPropertyChanged("employeeNumber", null == value); } }
        [DirectoryProperty("employeeType")]
        public string EmployeeType { get { return _employeeType; } set { _employeeType = value; NotifyPropertyChanged("employeeType", null == value); } }
        /// <summary>
        /// Paths of the groups the user is (to be) a member of.
        /// </summary>
        [DirectoryProperty("memberOf", true)]
        public object[] Groups { get { return _groups; } set { _groups = value; NotifyPropertyChanged("memberOf", null == value); } }
        [DirectoryProperty("thumbnailPhoto")]
        public byte[] ProfileImage { get { return _profileImage; } set { _profileImage = value; NotifyPropertyChanged("thumbnailPhoto", null == value); } }

        /// <summary>
        /// The password to set; never read from the directory.
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// DomainId and ContainerGuid have no DirectoryProperty, so they are never mapped to an
        /// attribute; ContainerGuid is a string, not a Guid like the Guid property.
        /// </summary>
        public int DomainId { get; set; }
        public string ContainerGuid { get; set; }
        /// <summary>
        /// Defaults to false. ScheduledDate then defaults to DateTime.MinValue, which agrees with
        /// its documented unscheduled value.
        /// </summary>
        public bool isScheduled { get; set; }
        public string RequestedBy { get; set; }
        /// <summary>
        /// DateTime.MinValue when the request is not scheduled.
        /// </summary>
        public DateTime ScheduledDate { get; set; }
        /// <summary>
        /// The mailbox rights to delegate: Exchange's access right names (FullAccess, SendAs ...).
        /// </summary>
        public string MailBoxRights { get; set; }
        #endregion

        #region Tabs
        /// <summary>
        /// Every tab property starts null. Assigning one does not call NotifyPropertyChanged on the
        /// user, so only the tab's own setters record its changes.
        /// </summary>
        [EntryCollectionProperty]
        public UserAccount Account { get; set; }
        [EntryCollectionProperty]
        public UserAddress Address { get; set; }
        [EntryCollectionProperty]
        public UserDailIn DailIn { get; set; }
        [EntryCollectionProperty]
        public UserEnvironment Environment { get; set; }
        [EntryCollectionProperty]
        public UserExchGeneral ExchGeneral { get; set; }
        [EntryCollectionProperty]
        public UserExchCustAttributes UserExchCustAttributes { get; set; }
        [EntryCollectionProperty]
        public UserExchMailFlowSettings ExchMailFlowSettings { get; set; }
        /// <summary>
        /// LiveCommServer holds a UserLCS, whose attributes all use the msRTCSIP- prefix.
        /// </summary>
        [EntryCollectionProperty]
        public UserLCS LiveCommServer { get; set; }
        [EntryCollectionProperty]
        public UserMailboxFeatures MailboxFeatures { get; set; }
        [EntryCollectionProperty]
        public UserMailboxSettings MailboxSettings { get; set; }
        [EntryCollectionProperty]
        public UserOrganization Organization { get; set; }
        [EntryCollectionProperty]
        public UserProfile Profile { get; set; }
        [EntryCollectionProperty]
        public UserTelephones Telephones { get; set; }
        [EntryCollectionProperty]
        public UserTerminal Terminal { get; set; }
        /// <summary>
        /// UserPowerShellScripts holds a UserPowerShell tab; like every tab here it is an
        /// auto-property with no change reporting of its own.
        /// </summary>
        [EntryCollectionProperty]
        public UserPowerShell UserPowerShellScripts { get; set; }
        #endregion
    }
}
