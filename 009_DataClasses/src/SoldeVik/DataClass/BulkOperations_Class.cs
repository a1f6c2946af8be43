/*
 * Defines four mutable property bags that hold settings for a computer entry, for sites and
 * subnets, for a schema class or attribute, and for a user modification. Each property only reads
 * or writes its backing field, with no validation, trimming or change notification, and no type
 * refers to another. Most string fields start as string.Empty, but some start null, so readers
 * must handle both null and empty strings. Every array starts null and is stored and returned by
 * reference, so a caller that sets one keeps shared access to it.
 */
namespace SoldeVik.DataClass
{
    /// <summary>
    /// Computer and Group have no initializer and read null until assigned, while every other
    /// string here reads empty, so a null check alone misses unset Location or Description values
    /// and an empty check alone misses unset Computer or Group.
    /// </summary>
    public class Computer_Class
    {
        private string _Computer;

        /// <summary>
        /// The empty body adds nothing: the field initializers run before it, so a new instance
        /// already has its empty strings in place.
        /// </summary>
        public Computer_Class() { }

        private string _Group;
        private string _Location = string.Empty;
        private string _ManagedBy = string.Empty;
        private string _Description = string.Empty;
        private string _SetAccountStatus = string.Empty;
        private string _AddRemoveGroup = string.Empty;
        private string _Domain = string.Empty;
        /// <summary>
        /// Domain, UserName, Password and DomainController live on each instance, so two entries
        /// can carry different values and nothing is shared between them.
        /// </summary>
        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        private string _DomainController = string.Empty;
        private string _AccountStatus = string.Empty;
        private string _Container = string.Empty;
        private string _Rename = string.Empty;
        private string _memberOf = string.Empty;
        /// <summary>
        /// Backs Prewindows2000; the field and property names differ, so search by the property
        /// name when tracing uses.
        /// </summary>
        private string _prewindowName = string.Empty;

        public string Prewindows2000
        {
            get { return _prewindowName; }
            set { _prewindowName = value; }
        }

        public string Computer
        {
            get { return _Computer; }
            set { _Computer = value; }
        }

        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }

        public string Location
        {
            get { return _Location; }
            set { _Location = value; }
        }

        /// <summary>
        /// Member names are case-sensitive in C#, so any lookup by name must use memberOf exactly,
        /// not MemberOf.
        /// </summary>
        public string memberOf
        {
            get { return _memberOf; }
            set { _memberOf = value; }
        }
        public string ManagedBy
        {
            get { return _ManagedBy; }
            set { _ManagedBy = value; }

        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        /// <summary>
        /// SetAccountStatus and AccountStatus are separate strings, so assigning one leaves the
        /// other unchanged.
        /// </summary>
        public string SetAccountStatus
        {
            get { return _SetAccountStatus; }
            set { _SetAccountStatus = value; }
        }
        /// <summary>
        /// AddRemoveGroup and Group are stored independently; nothing here checks that one is set
        /// when the other is.
        /// </summary>
        public string AddRemoveGroup
        {
            get { return _AddRemoveGroup; }
            set { _AddRemoveGroup = value; }
        }
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public string DomainController
        {
            get { return _DomainController; }
            set { _DomainController = value; }
        }

        public string AccountStatus
        {
            get { return _AccountStatus; }
            set { _AccountStatus = value; }
        }
        public string Container
        {
            get { return _Container; }
            set { _Container = value; }
        }
        /// <summary>
        /// Rename is independent of Computer; setting it leaves Computer untouched, so both values
        /// can be read side by side.
        /// </summary>
        public string Rename
        {
            get { return _Rename; }
            set { _Rename = value; }
        }
    }

    /// <summary>
    /// Strings with an initializer start empty, while Site, Cost, Replicate, Folder and SiteServer
    /// start null, Sites starts null, the three bools false and ChkOption 0.
    /// </summary>
    public class SitesandSubnets_Class
    {
        public SitesandSubnets_Class() { }

        private string _moveSite = string.Empty;
        private string _moveServer = string.Empty;
        private string _sitelink = string.Empty;

        /// <summary>
        /// MoveSite, MoveServer and SiteLink read empty by default, unlike Site and SiteServer,
        /// which read null, so a test written for one group does not fit the other.
        /// </summary>
        public string MoveSite
        {
            get { return _moveSite; }
            set { _moveSite = value; }
        }

        public string MoveServer
        {
            get { return _moveServer; }
            set { _moveServer = value; }
        }
        public string SiteLink
        {
            get { return _sitelink; }
            set { _sitelink = value; }
        }
        /// <summary>
        /// Backs DomainName; the field spelling differs from the property name.
        /// </summary>
        private string _domianName = string.Empty;
        private string _name = string.Empty;
        private string _description = string.Empty;
        private string _location = string.Empty;

        public string DomainName
        {
            get { return _domianName; }
            set { _domianName = value; }
        }
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public string Location
        {
            get { return _location; }
            set { _location = value; }
        }
        private bool _licenceSiteSettings;
        private bool _NTDSSiteSettings;
        private bool _servers;
        private string _site;
        /// <summary>
        /// Sites holds the caller's array itself; changing its elements after assignment changes
        /// what later readers of Sites see.
        /// </summary>
        private object[] _sites;
        /// <summary>
        /// Cost and Replicate are text; nothing here parses them or checks that they are numeric.
        /// </summary>
        private string _cost;
        private string _replicate;
        private string _folder;
        /// <summary>
        /// ChkOption accepts any int, including negatives, and stores it unchanged.
        /// </summary>
        private int _chkoption;

        /// <summary>
        /// A freshly built instance has all three settings off until a caller sets them.
        /// </summary>
        public bool LicenceSiteSettings
        {
            get { return _licenceSiteSettings; }
            set { _licenceSiteSettings = value; }
        }
        public bool NTDSSiteSettings
        {
            get { return _NTDSSiteSettings; }
            set { _NTDSSiteSettings = value; }
        }
        public bool Servers
        {
            get { return _servers; }
            set { _servers = value; }
        }
        public string Site
        {
            get { return _site; }
            set { _site = value; }
        }
        public object[] Sites
        {
            get { return _sites; }
            set { _sites = value; }
        }
        public string Cost
        {
            get { return _cost; }
            set { _cost = value; }
        }
        public string Replicate
        {
            get { return _replicate; }
            set { _replicate = value; }
        }
        public string Folder
        {
            get { return _folder; }
            set { _folder = value; }
        }
        public int ChkOption
        {
            get { return _chkoption; }
            set { _chkoption = value; }

        }

        private string _siteserver;
        public string SiteServer
        {
            get { return _siteserver; }
            set { _siteserver = value; }
        }
    }

    /// <summary>
    /// Carries fields for a schema class (ClassName, SubClass, ClassCategory, MayContain,
    /// MustContain) and for an attribute (AttributeName, syntaxes, bounds, SearchFlag,
    /// single-valued flag) in one type; nothing ties which group is filled.
    /// </summary>
    public class AD_Schema_ClassAndAttributes
    {
        private string _objectClass = string.Empty;
        private string _domainName = string.Empty;
        private string _className = string.Empty;
        private string _LADPDisplayName = string.Empty;
        private string _objectID = string.Empty;
        private string _subClass = string.Empty;
        private string _classCategory = string.Empty;
        private string _description = string.Empty;
        /// <summary>
        /// MayContain and MustContain start null rather than as empty arrays, so iterating either
        /// one unset throws NullReferenceException.
        /// </summary>
        private object[] _mayContain;
        private object[] _mustContain;
        private string _attributeName = string.Empty;
        private string _attributesyntax = string.Empty;
        private string _oMsyntax = string.Empty;
        /// <summary>
        /// Minimum and Maximum both start at 0, and nothing checks Minimum &lt;= Maximum, so a pair
        /// such as 10 and 5 is stored as given.
        /// </summary>
        private int _minimum;
        private int _maximum;
        private string _searchFlag = string.Empty;
        /// <summary>
        /// Starts false and is exposed through ISSinngleValued, spelled as it stands.
        /// </summary>
        private bool _isSingleValued;


        public string ObjectClass
        {
            get { return _objectClass; }
            set { _objectClass = value; }
        }
        public string DomainName
        {
            get { return _domainName; }
            set { _domainName = value; }
        }
        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }
        public string LADPDisplayName
        {
            get { return _LADPDisplayName; }
            set { _LADPDisplayName = value; }
        }
        public string ObjectID
        {
            get { return _objectID; }
            set { _objectID = value; }
        }
        public string SubClass
        {
            get { return _subClass; }
            set { _subClass = value; }
        }
        public string ClassCategory
        {
            get { return _classCategory; }
            set { _classCategory = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }
        public object[] MustContain
        {
            get { return _mustContain; }
            set { _mustContain = value; }
        }
        public object[] MayContain
        {
            get { return _mayContain; }
            set { _mayContain = value; }
        }

        public string AttributeName
        {
            get { return _attributeName; }
            set { _attributeName = value; }
        }
        public string AttributeSyntax
        {
            get { return _attributesyntax; }
            set { _attributesyntax = value; }
        }
        public string OMSyntax
        {
            get { return _oMsyntax; }
            set { _oMsyntax = value; }
        }

        public int Minimum
        {
            get { return _minimum; }
            set { _minimum = value; }
        }
        public int Maximum
        {
            get { return _maximum; }
            set { _maximum = value; }
        }
        public string SearchFlag
        {
            get { return _searchFlag; }
            set { _searchFlag = value; }
        }

        public bool ISSinngleValued
        {
            get { return _isSingleValued; }
            set { _isSingleValued = value; }
        }

    }
    /// <summary>
    /// Domain, DomainController, UserName, Password, LdapDomain and User have no initializer and
    /// read null until set; every other string reads empty, LogOnHours reads null, the two bools
    /// false and countryCode 0.
    /// </summary>
    public class BulkUserMod_Class
    {
        /// <summary>
        /// countryCode is an int while countryName and countryID are strings; all three are set
        /// separately and nothing keeps them consistent.
        /// </summary>
        private int _countryCode;
        private string _countryName = string.Empty;
        private string _countryID = string.Empty;
        private string _Domain;
        private string _DomainController;
        private string _UserName;
        private string _Password;
        private string _LdapDomain;
        private string _User;
        private string _SetPasswordtoUser = string.Empty;
        /// <summary>
        /// TypePassword and ConfirmPassword are stored side by side, and this class never compares
        /// them.
        /// </summary>
        private string _TypePassword = string.Empty;
        private string _ConfirmPassword = string.Empty;
        private string _DisplayNameFormat = string.Empty;
        private string _LogonNameFormat = string.Empty;
        private string _NameFormat = string.Empty;
        private string _SAMAccountNameFormat = string.Empty;
        private string _EnableDisabletheAccount = string.Empty;
        private string _AccountExpires = string.Empty;
        /// <summary>
        /// AccountExpireDate is text, not a DateTime; nothing here parses it or links it to
        /// AccountExpires.
        /// </summary>
        private string _AccountExpireDate = string.Empty;
        private string _Title = string.Empty;
        private string _Company = string.Empty;
        private string _Department = string.Empty;
        private string _Manager = string.Empty;
        private string _StateProvince = string.Empty;
        private string _Street = string.Empty;
        private string _City = string.Empty;
        private string _POBox = string.Empty;
        private string _ZipPostalCode = string.Empty;
        private string _CountryRegion = string.Empty;
        private string _ProfilePath = string.Empty;
        private string _LogonScript = string.Empty;
        private string _LocalPath = string.Empty;
        private string _Drive = string.Empty;
        private string _ContentTxt = string.Empty;
        private string _TelephoneNumber = string.Empty;
        private string _Home = string.Empty;
        private string _Pager = string.Empty;
        private string _Email = string.Empty;
        private string _Notes = string.Empty;
        private string _Office = string.Empty;
        private string _Description = string.Empty;
        private string _Mobile = string.Empty;
        private string _Fax = string.Empty;
        private string _IPPhone = string.Empty;
        private string _AddRemoveGroup = string.Empty;
        private string _Group = string.Empty;
        private string _PrimaryGroup = string.Empty;
        private string _OU = string.Empty;
        /// <summary>
        /// LogOnHours holds whatever byte array it is given; its length and layout are not checked
        /// here.
        /// </summary>
        private byte[] _LogOnHours;
        /// <summary>
        /// These two bools are independent; setting one true does not clear the other.
        /// </summary>
        private bool _rbLocalPath;
        private bool _rbConnect;


        /// <summary>
        /// countryName, countryID and countryCode start with a lower-case letter, unlike the other
        /// properties, and name lookups are case-sensitive.
        /// </summary>
        public string countryName
        {
            get { return _countryName; }
            set { _countryName = value; }
        }
        public string Notes
        {
            get { return _Notes; }
            set { _Notes = value; }
        }
        public string countryID
        {
            get { return _countryID; }
            set { _countryID = value; }
        }
        public int countryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }
        public string Domain
        {
            get { return _Domain; }
            set { _Domain = value; }
        }
        public string DomainController
        {
            get { return _DomainController; }
            set { _DomainController = value; }
        }
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public string LdapDomain
        {
            get { return _LdapDomain; }
            set { _LdapDomain = value; }
        }
        public string User
        {
            get { return _User; }
            set { _User = value; }
        }
        public string SetPasswordtoUser
        {
            get { return _SetPasswordtoUser; }
            set { _SetPasswordtoUser = value; }
        }
        public string TypePassword
        {
            get { return _TypePassword; }
            set { _TypePassword = value; }
        }
        public string ConfirmPassword
        {
            get { return _ConfirmPassword; }
            set { _ConfirmPassword = value; }
        }
        public string DisplayNameFormat
        {
            get { return _DisplayNameFormat; }
            set { _DisplayNameFormat = value; }
        }
        public string LogonNameFormat
        {
            get { return _LogonNameFormat; }
            set { _LogonNameFormat = value; }
        }
        public string NameFormat
        {
            get { return _NameFormat; }
            set { _NameFormat = value; }
        }
        public string SAMAccountNameFormat
        {
            get { return _SAMAccountNameFormat; }
            set { _SAMAccountNameFormat = value; }
        }
        public string EnableDisabletheAccount
        {
            get { return _EnableDisabletheAccount; }
            set { _EnableDisabletheAccount = value; }
        }
        public string AccountExpires
        {
            get { return _AccountExpires; }
            set { _AccountExpires = value; }
        }
        public string AccountExpireDate
        {
            get { return _AccountExpireDate; }
            set { _AccountExpireDate = value; }
        }
        public string Company
        {
            get { return _Company; }
            set { _Company = value; }
        }
        public string Department
        {
            get { return _Department; }
            set { _Department = value; }
        }
        public string Manager
        {
            get { return _Manager; }
            set { _Manager = value; }
        }
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        public string StateProvince
        {
            get { return _StateProvince; }
            set { _StateProvince = value; }
        }
        public string Street
        {
            get { return _Street; }
            set { _Street = value; }
        }
        public string City
        {
            get { return _City; }
            set { _City = value; }
        }
        public string POBox
        {
            get { return _POBox; }
            set { _POBox = value; }
        }
        public string ZipPostalCode
        {
            get { return _ZipPostalCode; }
            set { _ZipPostalCode = value; }
        }
        public string CountryRegion
        {
            get { return _CountryRegion; }
            set { _CountryRegion = value; }
        }
        public string ProfilePath
        {
            get { return _ProfilePath; }
            set { _ProfilePath = value; }
        }
        public string LogonScript
        {
            get { return _LogonScript; }
            set { _LogonScript = value; }
        }
        public string LocalPath
        {
            get { return _LocalPath; }
            set { _LocalPath = value; }
        }
        public string Drive
        {
            get { return _Drive; }
            set { _Drive = value; }
        }
        public string ContentTxt
        {
            get { return _ContentTxt; }
            set { _ContentTxt = value; }
        }
        public string TelephoneNumber
        {
            get { return _TelephoneNumber; }
            set { _TelephoneNumber = value; }
        }
        public string Home
        {
            get { return _Home; }
            set { _Home = value; }
        }
        /// <summary>
        /// Pager is the only virtual property in this class, so a derived class can override it
        /// while every other property keeps this plain get and set.
        /// </summary>
        public virtual string Pager
        {
            get { return _Pager; }
            set { _Pager = value; }
        }
        public string Email
        {
            get { return _Email; }
            set { _Email = value; }
        }
        public string Office
        {
            get { return _Office; }
            set { _Office = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }
        public string Mobile
        {
            get { return _Mobile; }
            set { _Mobile = value; }
        }
        public string Fax
        {
            get { return _Fax; }
            set { _Fax = value; }
        }
        public string IPPhone
        {
            get { return _IPPhone; }
            set { _IPPhone = value; }
        }
        public string AddRemoveGroup
        {
            get { return _AddRemoveGroup; }
            set { _AddRemoveGroup = value; }
        }
        public string Group
        {
            get { return _Group; }
            set { _Group = value; }
        }
        public string PrimaryGroup
        {
            get { return _PrimaryGroup; }
            set { _PrimaryGroup = value; }
        }
        public string OU
        {
            get { return _OU; }
            set { _OU = value; }
        }
        /// <summary>
        /// The getter hands back the same array instance, so edits made through it change this
        /// object's state.
        /// </summary>
        public byte[] LogOnHours
        {
            get { return _LogOnHours; }
            set { _LogOnHours = value; }
        }
        public bool rbLocalPath
        {
            get { return _rbLocalPath; }
            set { _rbLocalPath = value; }
        }
        /// <summary>
        /// Defaults to false, like rbLocalPath, until a caller assigns it.
        /// </summary>
        public bool rbConnect
        {
            get { return _rbConnect; }
            set { _rbConnect = value; }
        }


    }

}
