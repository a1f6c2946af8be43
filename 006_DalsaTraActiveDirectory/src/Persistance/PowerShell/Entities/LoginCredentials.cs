using System;
using System.Runtime.InteropServices;
using System.Security;

namespace DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities
{
    /// <summary>
    /// LoginCredentials Class. This class is used to collect all the
    /// credential data that is used in authentication
    /// </summary>
    public class LoginCredentials
    {
        //identity
        private string _id;
        //password
        private string _pwd;
        //Domain Id
        private int _domainId;
        /// <summary>
        /// Default constructor. Leaves all values unset
        /// </summary>
        public LoginCredentials()
        {
        }
        /// <summary>
        /// This constructor will only initialize the Username property
        /// </summary>
        public LoginCredentials(string usrname)
        {
            Username = usrname;
        }

        /// <summary>
        /// Constructor that accepts initial values for Username and Password
        /// </summary>        
        public LoginCredentials(string usrname, string passwd)
        {
            Username = usrname;
            Password = passwd;
        }

        /// <summary>
        /// Constructor that accepts initial values for Username and DomainId
        /// </summary>        
        public LoginCredentials(string usrname, int domainId)
        {
            Username = usrname;
            DomainId = domainId;
        }
        /// <summary>
        /// Constructor that accepts initial values for Username,Password and domain Id
        /// </summary>        
        public LoginCredentials(string usrname, string passwd, int domainId)
        {
            Username = usrname;
            Password = passwd;
            DomainId = domainId;
        }

        /// <summary>
        /// Username
        /// </summary>
        public string Username
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Password
        /// </summary>
        public string Password
        {
            get { return _pwd; }
            set { _pwd = value; }
        }
        /// <summary>
        /// DomainId
        /// </summary>
        public int DomainId
        {
            get { return _domainId; }
            set { _domainId = value; }
        }
        /// <summary>
        /// Returns the password as a .NET SecureString object. This function
        /// is used to prevent the plain text password from being in the
        /// data memory for long periods of time.
        /// </summary>
        public SecureString GetPasswordAsSecureString()
        {
            // The copy is built from the plain Password string, so that string stays in memory no
            // matter what happens to the SecureString.
            SecureString returnObj = new SecureString();
            if (Password != null)
            {
                foreach (char tmpChar in Password)
                {
                    returnObj.AppendChar(tmpChar);
                }
            }
            return returnObj;
        }

        /// <summary>
        /// Translate a SecureString to a String
        /// </summary>
        public String GetSecureStringContents(SecureString secureString)
        {
            // The BSTR is zeroed and freed right after it is read, so the unmanaged copy does not
            // outlive the call.
            return PtrToStringBSTR(SecureStringToBSTR(secureString));
        }

        /// <summary>
        /// Converts secure (protected in memory) string into a binary string
        /// </summary>
        private IntPtr SecureStringToBSTR(SecureString ss)
        {
            return Marshal.SecureStringToBSTR(ss);
        }
        /// <summary>
        /// Converts a binary string into Unicode string
        /// </summary>
        private string PtrToStringBSTR(IntPtr ptr)
        {
            String tmpString = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);
            return tmpString;
        }

        /// <summary>
        /// Returns whether or not this object is valid. This is defined as 
        /// having no null or zero-length strings
        /// </summary>
        public bool IsValid()
        {
            // Only the user name and password are checked; a DomainId of 0 still counts as valid.
            return (Username != null && Username.Length > 0 &&
                Password != null && Password.Length > 0);
        }
    }
}
