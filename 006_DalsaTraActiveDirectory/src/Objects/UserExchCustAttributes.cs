/*
 * Maps the fifteen custom attribute strings of a user entry, extensionAttribute1 to
 * extensionAttribute15, one property each. Every setter assigns its backing field and then calls
 * NotifyPropertyChanged with its own attribute name and a flag that is true only when the new
 * value is null. UserName has no DirectoryProperty, so it is never mapped to the directory and
 * setting it reports no change. Because all fifteen setters share one pattern, each property's
 * number must match its attribute's number; a copied block with one name left unchanged would
 * report the wrong attribute.
 */
using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// A user's Exchange custom attributes 1 to 15.
    /// </summary>
    [DirectoryType("user")]
    public class UserExchCustAttributes : EntryObject
    {
        /// <summary>
        /// The user's name, for messages.
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Every backing field starts null, so a newly built object holds no value for any
        /// attribute until its setter runs; reading an unset property gives null.
        /// </summary>
        private string _extensionAttribute1;
        [DirectoryProperty("extensionAttribute1")]
        public string ExtensionAttribute1
        {
            get { return _extensionAttribute1; }
            set
            {
                // The field is written before NotifyPropertyChanged runs, so anything that reads
                // ExtensionAttribute1 during that call already sees the new value.
                _extensionAttribute1 = value;
                // For example, setting "Sales" passes ("extensionAttribute1", false), and setting
                // null passes ("extensionAttribute1", true). Assigning the same value twice makes
                // the call twice, since no comparison is made.
                NotifyPropertyChanged("extensionAttribute1", value == null);
            }
        }

        private string _extensionAttribute2;
        /// <summary>
        /// The attribute name is a literal written twice, in the DirectoryProperty and in the call.
        /// Both must change together, or the property maps one attribute and reports another.
        /// </summary>
        [DirectoryProperty("extensionAttribute2")]
        public string ExtensionAttribute2
        {
            get { return _extensionAttribute2; }
            set
            {
                _extensionAttribute2 = value;
                NotifyPropertyChanged("extensionAttribute2", value == null);
            }
        }

        private string _extensionAttribute3;
        [DirectoryProperty("extensionAttribute3")]
        public string ExtensionAttribute3
        {
            get { return _extensionAttribute3; }
            set
            {
                _extensionAttribute3 = value;
                NotifyPropertyChanged("extensionAttribute3", value == null);
            }
        }

        private string _extensionAttribute4;
        [DirectoryProperty("extensionAttribute4")]
        public string ExtensionAttribute4
        {
            get { return _extensionAttribute4; }
            set
            {
                _extensionAttribute4 = value;
                NotifyPropertyChanged("extensionAttribute4", value == null);
            }
        }

        private string _extensionAttribute5;
        [DirectoryProperty("extensionAttribute5")]
        public string ExtensionAttribute5
        {
            get { return _extensionAttribute5; }
            set
            {
                _extensionAttribute5 = value;
                NotifyPropertyChanged("extensionAttribute5", value == null);
            }
        }

        /// <summary>
        /// Values are stored as given, with no trimming or length check done here.
        /// </summary>
        private string _extensionAttribute6;
        [DirectoryProperty("extensionAttribute6")]
        public string ExtensionAttribute6
        {
            get { return _extensionAttribute6; }
            set
            {
                _extensionAttribute6 = value;
                NotifyPropertyChanged("extensionAttribute6", value == null);
            }
        }

        private string _extensionAttribute7;
        [DirectoryProperty("extensionAttribute7")]
        public string ExtensionAttribute7
        {
            get { return _extensionAttribute7; }
            set
            {
                _extensionAttribute7 = value;
                NotifyPropertyChanged("extensionAttribute7", value == null);
            }
        }

        private string _extensionAttribute8;
        [DirectoryProperty("extensionAttribute8")]
        public string ExtensionAttribute8
        {
            get { return _extensionAttribute8; }
            set
            {
                _extensionAttribute8 = value;
                NotifyPropertyChanged("extensionAttribute8", value == null);
            }
        }

        private string _extensionAttribute9;
        [DirectoryProperty("extensionAttribute9")]
        public string ExtensionAttribute9
        {
            get { return _extensionAttribute9; }
            set
            {
                _extensionAttribute9 = value;
                NotifyPropertyChanged("extensionAttribute9", value == null);
            }
        }

        private string _extensionAttribute10;
        [DirectoryProperty("extensionAttribute10")]
        public string ExtensionAttribute10
        {
            get { return _extensionAttribute10; }
            set
            {
                _extensionAttribute10 = value;
                NotifyPropertyChanged("extensionAttribute10", value == null);
            }
        }

        private string _extensionAttribute11;
        [DirectoryProperty("extensionAttribute11")]
        public string ExtensionAttribute11
        {
            get { return _extensionAttribute11; }
            set
            {
                _extensionAttribute11 = value;
                NotifyPropertyChanged("extensionAttribute11", value == null);
            }
        }

        private string _extensionAttribute12;
        [DirectoryProperty("extensionAttribute12")]
        public string ExtensionAttribute12
        {
            get { return _extensionAttribute12; }
            set
            {
                _extensionAttribute12 = value;
                NotifyPropertyChanged("extensionAttribute12", value == null);
            }
        }

        private string _extensionAttribute13;
        [DirectoryProperty("extensionAttribute13")]
        public string ExtensionAttribute13
        {
            get { return _extensionAttribute13; }
            set
            {
                _extensionAttribute13 = value;
                NotifyPropertyChanged("extensionAttribute13", value == null);
            }
        }

        private string _extensionAttribute14;
        [DirectoryProperty("extensionAttribute14")]
        public string ExtensionAttribute14
        {
            get { return _extensionAttribute14; }
            set
            {
                _extensionAttribute14 = value;
                NotifyPropertyChanged("extensionAttribute14", value == null);
            }
        }

        /// <summary>
        /// extensionAttribute15 is the last mapped here; any further attribute needs its own field,
        /// property and name.
        /// </summary>
        private string _extensionAttribute15;
        [DirectoryProperty("extensionAttribute15")]
        public string ExtensionAttribute15
        {
            get { return _extensionAttribute15; }
            set
            {
                _extensionAttribute15 = value;
                NotifyPropertyChanged("extensionAttribute15", value == null);
            }
        }
    }
}
