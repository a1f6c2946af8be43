/*
 * Represents a directory object of class contact, with each property mapped to a directory
 * attribute by DirectoryProperty. Setters store the value and report the change with
 * NotifyPropertyChanged under the attribute's name, flagged when the new value is null; the
 * objectguid, whenCreated and whenChanged setters pass false instead. Name is the primary key: the
 * constructor registers it, and GetCnValue finds it by reflection when the entry's cn value is
 * needed.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.DirectoryServices;
using System.Reflection;
using DalsaTra.Utils;
using DalsaTra.Entities;

using DalsaTra.ActiveDirectory;
using DalsaTra.ActiveDirectory.Attributes;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;

namespace DalsaTra.ActiveDirectory.Objects
{
    [DirectoryType("contact")]
    public class Contact : EntryObject
    {
        public Contact()
        {
            // The lambda yields the property name "Name" rather than the attribute name "name", so
            // renaming the property keeps this key list in step.
            PrimaryKeyAttributes.Add(PropertyHelper<Contact>.GetProperty(x => x.Name).Name);
        }

        private Guid _guid;
        [DirectoryProperty("objectguid", true)]
        public Guid Guid
        {
            get { return _guid; }
            set
            {
                _guid = value;
                // The setter passes false instead of a null test because Guid is a value type and
                // cannot be null.
                NotifyPropertyChanged("objectguid", false);
            }
        }

        private string _firstName;
        [DirectoryProperty("givenName")]
        public string FirstName
        {
            get { return _firstName; }
            set 
            { 
                _firstName = value;
                NotifyPropertyChanged("givenName", value == null);
            }
        }

        /// <summary>
        /// Unlike the other mapped properties, Name has no backing field and raises no change
        /// notification when it is set.
        /// </summary>
        [DirectoryProperty("name", IsPrimaryKey = true)]
        public string Name { get; set; }

        private string _distinguishedName;
        [DirectoryProperty("distinguishedName", IsSpecial = true)]
        public string DistinguishedName
        {
            get { return _distinguishedName; }
            set 
            { 
                _distinguishedName = value;
                NotifyPropertyChanged("distinguishedName", value == null);
            }
        }

        /// <summary>
        /// Returns the value of the first component of DistinguishedName, or an empty string when
        /// DistinguishedName is null. Example: "CN=Front Desk,OU=Sales,DC=corp,DC=local" gives the
        /// first component "CN=Front Desk", and Substring(3) drops "CN=" to leave "Front Desk".
        /// </summary>
        public string ContainerID
        {
            get
            {
                if (DistinguishedName != null)
                {
                    // The split skips commas escaped with a backslash, so a name holding a comma
                    // stays whole (escaped); a first component shorter than three characters
                    // makes Substring throw.
                    string[] dn = ValidValuesFinder.SplitDistinguishedName(DistinguishedName);
                    return dn[0].Substring(3);
                }
                else
                { return ""; }
            }
        }

        private string _middleName;
        [DirectoryProperty("initials")]
        public string MiddleName
        {
            get { return _middleName; }
            set 
            { 
                _middleName = value;
                NotifyPropertyChanged("initials", value == null);
            }
        }


        private string _lastName;
        [DirectoryProperty("sn")]
        public string LastName
        {
            get { return _lastName; }
            set 
            { 
                _lastName = value;
                NotifyPropertyChanged("sn", value == null);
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

        private string _description;
        [DirectoryProperty("description")]
        public string Description
        {
            get { return _description; }
            set 
            { 
                _description = value;
                NotifyPropertyChanged("description", value == null);
            }
        }

        private string _officeAddress;
        [DirectoryProperty("physicalDeliveryOfficeName")]
        public string OfficeAddress
        {
            get { return _officeAddress; }
            set 
            { 
                _officeAddress = value;
                NotifyPropertyChanged("physicalDeliveryOfficeName", value == null);
            }
        }

        private string _telephoneNumber;
        [DirectoryProperty("telephoneNumber")]
        public string TelephoneNumber
        {
            get { return _telephoneNumber; }
            set 
            { 
                _telephoneNumber = value;
                NotifyPropertyChanged("telephoneNumber", value == null);
            }
        }

        private string _email;
        [DirectoryProperty("mail")]
        public string Email
        {
            get { return _email; }
            set 
            { 
                _email = value;
                NotifyPropertyChanged("mail", value == null);
            }
        }

        private string _webPage;
        [DirectoryProperty("wWWHomePage")]
        public string WebPage
        {
            get { return _webPage; }
            set 
            { 
                _webPage = value;
                NotifyPropertyChanged("wWWHomePage", value == null);
            }
        }

        private DateTime _createdDate;
        /// <summary>
        /// DateTime is a value type, so, as with objectguid, the change is always reported with
        /// false.
        /// </summary>
        [DirectoryProperty("whenCreated", true)]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set 
            { 
                _createdDate = value;
                NotifyPropertyChanged("whenCreated", false);
            }
        }

        private DateTime _modifiedDate;
        [DirectoryProperty("whenChanged", true)]
        public DateTime ModifiedDate
        {
            get { return _modifiedDate; }
            set 
            { 
                _modifiedDate = value;
                NotifyPropertyChanged("whenChanged", false);
            }
        }


        private string _commonName;
        [DirectoryProperty("cn", true)]
        public string CommonName
        {
            get { return _commonName; }
            set
            {
                _commonName = value;
                // cn carries true in its DirectoryProperty, as the objectguid and date attributes
                // do, yet its setter still flags a null assignment.
                NotifyPropertyChanged("cn", value == null);
            }
        }


        [EntryCollectionProperty]
        public ContactAddress Address
        { get; set; }

        [EntryCollectionProperty]
        public ContactExchangeMail ExchangeSettings
        { get; set; }

        [EntryCollectionProperty]
        public ContactOrganization ContactOrganization
        { get; set; }

        [EntryCollectionProperty]
        public ContactPhone ContactPhone
        { get; set; }

       
        public string Rename
        { get; set; }

        /// <summary>
        /// Walks ElementType's properties for the first one whose attribute name, as
        /// AttributeHelper reports it, equals "name" ignoring case, and returns that property's
        /// value as text. Convert.ToString on an object turns null into an empty string, so the
        /// first match always ends the search. Null comes back only when no property maps to
        /// "name".
        /// </summary>
        internal override string GetCnValue()
        {
            String cn = null;

            foreach (PropertyInfo pInfo in ElementType.GetProperties())
            {
                string directoryAttribute = AttributeHelper.GetAttributeName(pInfo);
                if (directoryAttribute != null && directoryAttribute.ToLower() == "name")
                {
                    cn = Convert.ToString(pInfo.GetValue(this, null));
                    if (cn != null)
                        break;
                }
            }
            return cn;
        }
        public string ContainerGuid { get; set; }
    }
}
