/*
 * Holds one organizational unit's name, container, address fields, country values, manager list
 * and credentials, plus six Status bools. Each Status bool is stored apart from the value whose
 * name it shares, so a false flag neither clears nor hides that value.
 */
namespace SoldeVik.DataClass
{
    /// <summary>
    /// Every string starts empty, the six Status bools false, CountryCode 0 and ManagedBy null.
    /// </summary>
    public class OU_Class
    {
        private string _Container = string.Empty;
        /// <summary>
        /// The field initializers run before this empty body, whatever their position relative to
        /// it in the class.
        /// </summary>
        public OU_Class() { }
        private bool _DescriptionStatus;
        private bool _StreetStatus;
        private bool _CityStatus;
        private bool _StateStatus;
        private bool _ZipStatus;
        private bool _CountryStatus;
        /// <summary>
        /// Backs the property OU; no property named OUName exists.
        /// </summary>
        private string _OUName = string.Empty;
        /// <summary>
        /// ManagedBy here is an object array, unlike Computer_Class.ManagedBy, which is a string,
        /// so values cannot be copied between the two directly.
        /// </summary>
        private object[] _ManagedBy;
        private string _UserName = string.Empty;
        private string _Password = string.Empty;
        private string _domain=string.Empty;
        private string _Description = string.Empty;
        private string _Street = string.Empty;
        private string _City = string.Empty;
        private string _State = string.Empty;
        private string _Zip = string.Empty;
        private string _countryName = string.Empty;
        private string _countryID = string.Empty;
        /// <summary>
        /// CountryCode is an int set separately from CountryName and CountryID; nothing keeps the
        /// three consistent.
        /// </summary>
        private int _countryCode;


        public bool DescriptionStatus
        {
            get { return _DescriptionStatus; }
            set { _DescriptionStatus = value; }
        }
        public bool StreetStatus
        {
            get { return _StreetStatus; }
            set { _StreetStatus = value; }
        }
        public bool CityStatus
        {
            get { return _CityStatus; }
            set { _CityStatus = value; }
        }
        public bool StateStatus
        {
            get { return _StateStatus; }
            set { _StateStatus = value; }

        }
        public bool ZipStatus
        {
            get { return _ZipStatus; }
            set { _ZipStatus = value; }
        }
        public bool CountryStatus
        {
            get { return _CountryStatus; }
            set { _CountryStatus = value; }
        }
        /// <summary>
        /// Backed by _domain, the only field here with a lower-case start besides the country
        /// fields.
        /// </summary>
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }
        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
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
        public string State
        {
            get { return _State; }
            set { _State = value; }
        }
        public string Zip
        {
            get { return _Zip; }
            set { _Zip = value; }
        }
        public string CountryName
        {
            get { return _countryName; }
            set { _countryName = value; }
        }
        public string CountryID
        {
            get { return _countryID; }
            set { _countryID = value; }
        }
        public int CountryCode
        {
            get { return _countryCode; }
            set { _countryCode = value; }
        }
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        public string Container
        {
            get { return _Container; }
            set { _Container = value; }
        }
        public string OU
        {
            get { return _OUName; }
            set { _OUName = value; }
        }
        /// <summary>
        /// Returns the stored array itself, so changing its elements through the getter alters this
        /// object.
        /// </summary>
        public object[] ManagedBy
        {
            get { return _ManagedBy; }
            set { _ManagedBy = value; }
        }
    }

}
