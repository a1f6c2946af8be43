using System;
using System.Collections.Generic;
using System.Data;
using System.DirectoryServices;
using System.Reflection;
using System.Security;
using ActiveDs;
using DalsaTra.ActiveDirectory.Persistance;
using DalsaTra.ActiveDirectory.Utils;
using DalsaTra.Entities;

namespace DalsaTra.ActiveDirectory.Managers
{
    /// <summary>
    /// UserAuthenticationManager class
    /// </summary>
    public class UserAuthenticationManager
    {
        /// <summary>
        /// The Filter to Search With SamAccountName
        /// </summary>
        private string filterToSearchWithSamAccountName = "(&(objectclass=user)(objectCategory=person)(sAMAccountName={0}))";
        /// <summary>
        ///lstPropertiesToSearch
        /// </summary>
        private List<string> lstPropertiesToSearch = new List<string> { "objectGUID", "sAMAccountName", "pwdLastSet", "givenName", "sn", "distinguishedName", "userPrincipalName" };
        /// <summary>
        /// Iuser object
        /// </summary>
        IUser iUser;

        /// <summary>
        /// This Method check User is Authenticated or not 
        /// </summary>
        /// <param name="userName">UserName of the User</param>
        /// <param name="password">Password of the User</param>
        /// <param name="domainId">DomainId of the User</param>
        /// <returns>User entity</returns>
        public IUser IsAuthenticated(string userName, string password, int domainId)
        {
            IUser returnObject = null;
            string strUserGuid = string.Empty;
            string strSamAccountName = string.Empty;
            iUser = new User();
            // The lookup runs under a built-in administrative identity, so the user can be found
            // before their own password has been checked.
            iUser.UserName = "admin";
            iUser.IsSuperAdmin = true;
            iUser.ImpersonationEnabled = true;
            // The user name is escaped before it goes into the filter, so characters like * or (
            // cannot change the query's meaning.
            string strSearchingFilter = string.Format(filterToSearchWithSamAccountName, EscapeLdapFilterValue(userName));

            using (ActiveDirectoryAccess ada = new ActiveDirectoryAccess(domainId, iUser))//instance for all Userinformatoion  AD PATH
            {
                ActiveDirectorySearcher ads = new ActiveDirectorySearcher(ada, strSearchingFilter, lstPropertiesToSearch);
                SearchResult adsResult = ads.DirectorySearcher.FindOne();
                // The checks run in a fixed order: existence and the password, which both fail
                // with the same message key, and only then delegation in the database, disabled,
                // locked and must-change-password, each with its own message key.
                if (adsResult == null) throw new Exception("LOGIN_FAILED_HDR");
                using (DirectoryEntry userEntry = adsResult.GetDirectoryEntry())
                {
                    strUserGuid = userEntry.Guid.ToString();
                    strSamAccountName = userEntry.Properties.Contains("sAMAccountName") ? userEntry.Properties["sAMAccountName"][0] == null ? "" : userEntry.Properties["sAMAccountName"][0].ToString() : "";
                    // The password is tested by binding with the user's own credentials before
                    // the account's state is told.
                    if (!IsUserNameAndPasswordValid(strSamAccountName, password, domainId)) throw new Exception("LOGIN_FAILED_HDR");
                    if (!UserExistsinDB(strUserGuid, domainId)) throw new Exception("USER_NOT_DELEGATED_TO_ADM");
                    IADsUser adsUser = (IADsUser)userEntry.NativeObject;
                    if (adsUser.AccountDisabled) throw new Exception("USER_ACC_DISABLED_INAD_MSG");
                    if (adsUser.IsAccountLocked) throw new Exception("USER_ACC_LOCKED_INAD_MSG");
                    // If pwdLastSet is missing or unreadable, the converter returns 1, so the
                    // must-change-password check is skipped rather than tripped.
                    long passwordLastSet = ConvertADSLargeIntegerToInt64(userEntry.Properties["pwdLastSet"].Value);
                    // A pwdLastSet of zero means the user must change their password at next
                    // logon.
                    if (passwordLastSet == 0) throw new Exception("USER_MUST_CHNG_PWD");
                }
            }
            returnObject = new User();
            returnObject.UserDomainName = ValidValuesFinder.GetFriendlyDomainName(domainId);
            returnObject.UserDomainId = domainId;
            returnObject.UserName = strSamAccountName;
            returnObject.Password = password;
            returnObject.UserGuid = strUserGuid;
            return returnObject;
        }

        /// <summary>
        /// Escapes a value for use inside an LDAP search filter (RFC 4515)
        /// </summary>
        /// <param name="value">the value to escape</param>
        /// <returns>the escaped value</returns>
        private static string EscapeLdapFilterValue(string value)
        {
            if (value == null) return null;
            // The backslash is replaced first; otherwise the backslashes added by the later
            // replacements would be escaped again. For example, "a*" becomes "a\2a".
            return value.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29").Replace("\0", "\\00");
        }

        /// <summary>
        /// This methoid Converts ADS Large Integer to Int64
        /// </summary>
        /// <param name="adsLargeInteger"></param>
        /// <returns></returns>
        private long ConvertADSLargeIntegerToInt64(Object adsLargeInteger)
        {
            try
            {
                int highPart = (int)adsLargeInteger.GetType().InvokeMember("HighPart", BindingFlags.GetProperty, null, adsLargeInteger, null);
                int lowPart = (int)adsLargeInteger.GetType().InvokeMember("LowPart", BindingFlags.GetProperty, null, adsLargeInteger, null);
                // The 64-bit value is high times 2^32 plus low. For example, high 1 and low 5 give
                // 4294967301.
                return (long)highPart * (long)0x100000000 + (long)lowPart;
            }
            catch (Exception) { }
            // Any reflection failure ends here and returns 1, a nonzero value chosen so it is not
            // read as "must change password".
            return 1;
        }
        /// <summary>
        /// This Method Checks User name and password is valid or not
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="domainId"></param>
        /// <returns>True or False</returns>
        private bool IsUserNameAndPasswordValid(string userName, string password, int domainId)
        {
            iUser = new User();
            iUser.UserName = userName;
            iUser.Password = password;
            iUser.UserDomainName = ValidValuesFinder.GetFriendlyDomainName(domainId);
            iUser.IsSuperAdmin = false;
            iUser.ImpersonationEnabled = false;
            try
            {
                using (ActiveDirectoryAccess DomainDirectoryAccess = new ActiveDirectoryAccess(domainId, iUser))
                {
                    // A failed bind surfaces as an exception or a null entry; both count as
                    // invalid credentials.
                    if (DomainDirectoryAccess.DirectoryEntry != null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Checking User Exists in DataBase or Not
        /// </summary>
        /// <param name="userobjectGuid">userGuid</param>
        /// <param name="domainId"></param>
        /// <returns>True or False</returns>
        private static bool UserExistsinDB(string userobjectGuid, int domainId)
        {
            bool userExists = false;
            try
            {
                // The GUID comes from the directory entry's Guid.ToString(), so it is in standard
                // dashed form.
                string condition = "USER_GUID='" + userobjectGuid + "' AND DOMAIN_ID =" + domainId;
                DataSet ds = DalsaTra.Persistance.DBAccess.GetDataSet("SELECT * FROM SECURITY_USERS WHERE " + condition, "SECURITY_USERS");
                if (ds.Tables["SECURITY_USERS"].Rows.Count > 0)
                {
                    userExists = true;
                }
            }
            catch (Exception eobj)
            {
                // Database errors are logged and reported as "user not found", which denies the
                // login.
                SoldeVik.Logger.LogError.Publish(eobj);
            }
            return userExists;
        }

    }
}
