/*
 * Builds directory object models (users, groups, computers, OUs and GPOs) from DataSets whose
 * tables are named after AD_* record sets. The user and group conversions first create every
 * sub-object and attach it to the parent. They then read row 0 of each named table in a fixed
 * order, and each section sits in its own try/catch, so a bad value stops only the rest of that
 * section and later sections still run. Private helpers turn flags read from the data into encoded
 * values: a 0–7 mobile code, three '§'-separated protocol strings and a group type string. The
 * computer, OU and GPO conversions read three columns from AD_OBJECT_DELETE with no error
 * handling, so any failure reaches the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Persistance;
using SoldeVik.QueryHelper;

namespace MireVo.ADM.Common.ConvertData
{
    /// <summary>
    /// Stateless converter: it declares no fields, so one instance can be reused for any number of
    /// conversions, and each public method builds and returns a fresh object graph from the DataSet
    /// it is given.
    /// </summary>
    public class ConvertDSToObject
    {
        #region Local Method
        /// <summary>
        /// Packs the three ActiveSync flags into one code (msExchOmaAdminWirelessEnable): 1 when
        /// up-to-date notifications are off, 2 when Outlook mobile access is off, 4 when
        /// user-initiated sync is off. Example: mobile=false, initSync=true, upToDate=false gives 3.
        /// </summary>
        private int MobileServices(bool EXCHOUTLOOKMOBILE, bool EXCHUSERINITSYNC, bool EXCHUPTODATE)
        {
            // Every one of the eight true/false combinations of the three flags has its own branch
            // below, so this starting 0 is only kept by the all-true branch, which sets 0
            // explicitly.
            int mobilevalue = 0;
            // The '!= false' tests read the same as the plain flag, so the chain is a truth table
            // ordered by result; for example mobile=true, initSync=true, upToDate=true lands here
            // and yields 0.
            if (EXCHOUTLOOKMOBILE && EXCHUSERINITSYNC != false && EXCHUPTODATE != false)
            {
                mobilevalue = 0;
            }
            else if (EXCHOUTLOOKMOBILE && EXCHUSERINITSYNC != false && !EXCHUPTODATE)
            {
                mobilevalue = 1;
            }
            else if (!EXCHOUTLOOKMOBILE && EXCHUSERINITSYNC != false && EXCHUPTODATE != false)
            {
                mobilevalue = 2;
            }
            else if (!EXCHOUTLOOKMOBILE && EXCHUSERINITSYNC != false && !EXCHUPTODATE)
            {
                mobilevalue = 3;
            }
            else if (EXCHOUTLOOKMOBILE && !EXCHUSERINITSYNC && EXCHUPTODATE != false)
            {
                // With only user-initiated sync off, just the 4 part applies; turning up-to-date
                // notifications off as well adds 1, which is the next branch's 5.
                mobilevalue = 4;
            }
            else if (EXCHOUTLOOKMOBILE && !EXCHUSERINITSYNC && !EXCHUPTODATE)
            {
                mobilevalue = 5;
            }
            else if (!EXCHOUTLOOKMOBILE && !EXCHUSERINITSYNC && EXCHUPTODATE != false)
            {
                mobilevalue = 6;
            }
            else if (!EXCHOUTLOOKMOBILE && !EXCHUSERINITSYNC && !EXCHUPTODATE)
            {
                // All three flags off adds every part: 1 + 2 + 4 = 7, the largest value this
                // method can return.
                mobilevalue = 7;
            }
            // Because the branches cover every combination, the result is always in the range 0 to
            // 7, and the caller stores it unchanged in MailboxFeatures.MobileServices.
            return mobilevalue;
        }
        /// <summary>
        /// Returns one '§'-separated string per protocol in the fixed order HTTP, POP3, IMAP4, so
        /// array slots 0, 1 and 2 belong to EXCHOUTLOOKWEB, EXCHPOP3 and EXCHIMAP4 respectively;
        /// the caller stores the whole array as MailboxFeatures.ProtocolSettings.
        /// </summary>
        private object[] protocolSetting(bool EXCHOUTLOOKWEB, bool EXCHPOP3, bool EXCHIMAP4)
        {
            // The array is created anew on every call, so a caller may keep or change the returned
            // array without affecting the defaults seen by later calls.
            object[] protocolValue = { "HTTP§1§1§§§§§§", "POP3§1§1§4§ISO-8859-1§0§§§", "IMAP4§1§1§4§ISO-8859-1§0§1§0§0" };
            // Each flag only swaps its own slot, and the swap changes only the second field from 1
            // to 0; example: web=true, pop3=false, imap4=true leaves slots 0 and 2 at their
            // defaults and makes slot 1 'POP3§0§1§4§ISO-8859-1§0§§§'.
            if (!EXCHOUTLOOKWEB)
            {
                protocolValue[0] = "HTTP§0§1§§§§§§";
            }
            if (!EXCHPOP3)
            {
                protocolValue[1] = "POP3§0§1§4§ISO-8859-1§0§§§";
            }
            if (!EXCHIMAP4)
            {
                protocolValue[2] = "IMAP4§0§1§4§ISO-8859-1§0§1§0§0";
            }
            // Example: all three flags true returns the three default strings unchanged, and all
            // three false returns the same strings with the second field of each set to 0.
            return protocolValue;
        }
        /// <summary>
        /// Maps the five group flags to a groupType value given as decimal text. The checks are
        /// independent ifs run in order, so when several pairs match the last one wins; for example
        /// isDistribtion, isGlobal and isSecurity all true first gives '2' and is then overwritten
        /// with '-2147483646' by the security-global check.
        /// </summary>
        private string grouptype(bool isDistribtion, bool isDomainLocal, bool isGlobal, bool isSecurity, bool isUniversal)
        {
            // This starting value is also what comes back when no pair below matches, for example
            // when all five flags are false or when a scope flag is set with neither isDistribtion
            // nor isSecurity.
            string groupType = "-2147483644"; //isSecurity+isDomainLocal
            if (isDistribtion == true && isGlobal == true)
            {
                // The distribution results are small positive values: global 2, universal 8,
                // domain local 4; any of them is replaced if isSecurity is also true together with
                // a scope flag.
                groupType = "2";
            }
            if (isDistribtion == true && isUniversal == true)
            {
                groupType = "8";
            }
            if (isDistribtion == true && isDomainLocal == true)
            {
                groupType = "4";
            }
            // Each security value is the matching distribution value plus int.MinValue: 2 -
            // 2147483648 = -2147483646, 4 gives -2147483644 and 8 gives -2147483640.
            if (isSecurity == true && isGlobal == true)
            {
                groupType = "-2147483646";
            }
            if (isSecurity == true && isDomainLocal == true)
            {
                groupType = "-2147483644";
            }
            if (isSecurity == true && isUniversal == true)
            {
                // Universal is checked last, so a security group flagged as both global and
                // universal ends as '-2147483640'.
                groupType = "-2147483640";
            }
            // The value goes back as a string, and ConvertGroupData stores it in ApGroup.GroupType
            // without parsing it.
            return groupType;
        }
        #endregion

        #region Convert User Data to User Object
        /// <summary>
        /// Reads the tables AD_USER, AD_USER_GENERAL, AD_USER_ACCOUNT, AD_USER_CONTACT,
        /// AD_USER_EXCH_MBOX, AD_USER_TERMINAL, AD_USER_OTHER_SETTINGS, AD_USER_CUSTATTR and
        /// AD_USER_LIST from ds, in that order, and then loads the profile picture through a
        /// separate query. The result is always the same User instance, filled as far as the data
        /// allowed.
        /// </summary>
        public User ConvertUserDataToUserObject(DataSet ds)
        {

            // All sub-objects are created before any table is read.
            User ApUser = new User();
            UserAccount account = new UserAccount();
            UserAddress address = new UserAddress();
            UserDailIn dailIn = new UserDailIn();
            UserEnvironment environment = new UserEnvironment();
            UserExchGeneral exchGeneral = new UserExchGeneral();
            UserExchMailFlowSettings exchMailFlowSettings = new UserExchMailFlowSettings();
            UserLCS liveCommServer = new UserLCS();
            UserMailboxFeatures mailBoxFeatures = new UserMailboxFeatures();
            UserMailboxSettings mailBoxSettings = new UserMailboxSettings();
            UserOrganization organization = new UserOrganization();
            UserProfile profile = new UserProfile();
            UserTelephones telephones = new UserTelephones();
            UserTerminal terminal = new UserTerminal();
            UserPowerShell userPowerShell = new UserPowerShell();

            // The sections below write through these properties (for example
            // ApUser.Telephones.Office or ApUser.Account.DisableAccount), so each one is attached
            // here before the try starts rather than inside the section that first uses it.
            ApUser.Account = account;
            ApUser.Address = address;
            ApUser.DailIn = dailIn;
            ApUser.Environment = environment;
            ApUser.ExchGeneral = exchGeneral;
            ApUser.ExchMailFlowSettings = exchMailFlowSettings;
            ApUser.LiveCommServer = liveCommServer;
            ApUser.MailboxFeatures = mailBoxFeatures;
            ApUser.MailboxSettings = mailBoxSettings;
            ApUser.Organization = organization;
            ApUser.Profile = profile;
            ApUser.Telephones = telephones;
            ApUser.Terminal = terminal;
            ApUser.UserPowerShellScripts = userPowerShell;
            // The outer try catches what the per-section handlers cannot, mainly a table missing
            // from ds (the DataTableCollection name indexer yields null, so .Rows throws) or a
            // failure in the picture lookup; it logs the error and falls through to the final
            // return with whatever has been filled so far.
            try
            {
                #region Set  AD_USER
                // Each section runs only when its table has at least one row and reads row 0
                // alone, so extra rows in these single-record tables are ignored.
                if (ds.Tables["AD_USER"].Rows.Count > 0)
                {
                    try
                    {
                        // new Guid throws FormatException for a blank or malformed USER_ID, which
                        // ends this section before UserName, DomainId, ContainerGuid and the
                        // scheduling fields are set.
                        ApUser.Guid = new Guid(ds.Tables["AD_USER"].Rows[0]["USER_ID"].ToString());
                        // DBNull.ToString() gives an empty string, so a null USER_NAME column also
                        // ends up as ''.
                        ApUser.UserName = string.IsNullOrWhiteSpace(ds.Tables["AD_USER"].Rows[0]["USER_NAME"].ToString()) ? "" : ds.Tables["AD_USER"].Rows[0]["USER_NAME"].ToString();
                        // Convert.ToInt32 on the empty text from a null column throws, so
                        // DOMAIN_ID must hold an integer for the scheduling fields after it to be
                        // read.
                        ApUser.DomainId = Convert.ToInt32(ds.Tables["AD_USER"].Rows[0]["DOMAIN_ID"].ToString());
                        ApUser.ContainerGuid = ds.Tables["AD_USER"].Rows[0]["CONTAINER"].ToString();
                        // A blank IS_SHEDULED counts as false; otherwise the text must read 'True'
                        // or 'False' in any letter case, and a stored '1' makes Convert.ToBoolean
                        // throw.
                        ApUser.isScheduled = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER"].Rows[0]["IS_SHEDULED"].ToString()) && Convert.ToBoolean(ds.Tables["AD_USER"].Rows[0]["IS_SHEDULED"].ToString()));
                        ApUser.RequestedBy = ds.Tables["AD_USER"].Rows[0]["REQUESTEDBY"].ToString();
                        // A blank EFFECTEDDATE becomes DateTime.MinValue, which marks "no date";
                        // otherwise DateTime.Parse reads the text using the current culture's date
                        // format, and unparseable text throws and is logged by the catch below.
                        ApUser.ScheduledDate = (string.IsNullOrWhiteSpace(ds.Tables["AD_USER"].Rows[0]["EFFECTEDDATE"].ToString()) ? DateTime.MinValue : DateTime.Parse(ds.Tables["AD_USER"].Rows[0]["EFFECTEDDATE"].ToString()));

                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_GENERAL
                // From here on most columns follow one rule: a blank or null value leaves the
                // property at what the new object already held, so only non-blank values overwrite
                // anything.
                if (ds.Tables["AD_USER_GENERAL"].Rows.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["LOGONNAME"].ToString()))
                        {
                            ApUser.UserLogonName = ds.Tables["AD_USER_GENERAL"].Rows[0]["LOGONNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["SAMACCOUNTNAME"].ToString()))
                        {
                            // When present, SAMACCOUNTNAME replaces the UserName already taken
                            // from AD_USER.USER_NAME, which relies on the AD_USER section running
                            // first.
                            ApUser.UserName = ds.Tables["AD_USER_GENERAL"].Rows[0]["SAMACCOUNTNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["FIRSTNAME"].ToString()))
                        {
                            ApUser.FirstName = ds.Tables["AD_USER_GENERAL"].Rows[0]["FIRSTNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["MIDDLENAME"].ToString()))
                        {
                            ApUser.MiddleName = ds.Tables["AD_USER_GENERAL"].Rows[0]["MIDDLENAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["LASTNAME"].ToString()))
                        {
                            ApUser.LastName = ds.Tables["AD_USER_GENERAL"].Rows[0]["LASTNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["DISPLAYNAME"].ToString()))
                        {
                            ApUser.DisplayName = ds.Tables["AD_USER_GENERAL"].Rows[0]["DISPLAYNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["DESCRIPTION"].ToString()))
                        {
                            ApUser.Description = ds.Tables["AD_USER_GENERAL"].Rows[0]["DESCRIPTION"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["OFFICEADDRESS"].ToString()))
                        {
                            // The OFFICEADDRESS text from the general table is stored on the
                            // Telephones sub-object, next to the telephone number, not on Address.
                            ApUser.Telephones.Office = ds.Tables["AD_USER_GENERAL"].Rows[0]["OFFICEADDRESS"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["TELEPHONENO"].ToString()))
                        {
                            ApUser.Telephones.TelephoneNumber = ds.Tables["AD_USER_GENERAL"].Rows[0]["TELEPHONENO"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["EMAIL"].ToString()))
                        {
                            ApUser.Email = ds.Tables["AD_USER_GENERAL"].Rows[0]["EMAIL"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["WEBPAGE"].ToString()))
                        {
                            ApUser.WebPage = ds.Tables["AD_USER_GENERAL"].Rows[0]["WEBPAGE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEEID"].ToString()))
                        {
                            ApUser.EmployeeID = ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEEID"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEENUMBER"].ToString()))
                        {
                            ApUser.EmployeeNumber = ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEENUMBER"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEETYPE"].ToString()))
                        {
                            ApUser.EmployeeType = ds.Tables["AD_USER_GENERAL"].Rows[0]["EMPLOYEETYPE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["PS_FILENAME"].ToString()))
                        {
                            // The PowerShell file name and content are copied independently, so a
                            // row may supply one without the other.
                            ApUser.UserPowerShellScripts.PSFileName = ds.Tables["AD_USER_GENERAL"].Rows[0]["PS_FILENAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_GENERAL"].Rows[0]["PS_CONTENT"].ToString()))
                        {
                            ApUser.UserPowerShellScripts.PSFileContent = ds.Tables["AD_USER_GENERAL"].Rows[0]["PS_CONTENT"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_ACCOUNT
                if (ds.Tables["AD_USER_ACCOUNT"].Rows.Count > 0)
                {
                    try
                    {
                        // Account settings are spread over three sub-objects: Profile for paths
                        // and scripts, Account for restrictions and flags, and DailIn for
                        // remote-access values.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["PROFILEPATH"].ToString()))
                        {
                            ApUser.Profile.ProfilePath = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["PROFILEPATH"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["LOGONSCRIPT"].ToString()))
                        {
                            ApUser.Profile.LogonScript = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["LOGONSCRIPT"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["HOMEDRIVE"].ToString()))
                        {
                            ApUser.Profile.HomeDrive = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["HOMEDRIVE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["HOMEDIRECTORY"].ToString()))
                        {
                            ApUser.Profile.HomeDirectory = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["HOMEDIRECTORY"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["USERWORKSTATIONS"].ToString()))
                        {
                            // The USERWORKSTATIONS text is stored as one string with no splitting
                            // or validation.
                            ApUser.Account.LogonRestriction = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["USERWORKSTATIONS"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["DAIL_IN_PERMISSION"].ToString()))
                        {
                            // Only the exact texts '1' and '0' set DailinPermission; any other
                            // non-blank value leaves it untouched instead of throwing.
                            if (ds.Tables["AD_USER_ACCOUNT"].Rows[0]["DAIL_IN_PERMISSION"].ToString() == "1" || ds.Tables["AD_USER_ACCOUNT"].Rows[0]["DAIL_IN_PERMISSION"].ToString() == "0")
                            {
                                ApUser.DailIn.DailinPermission = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["DAIL_IN_PERMISSION"].ToString() == "1";
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["CALLBACKOPTTION"].ToString()))
                        {
                            // CALLBACKOPTTION must be integer text; anything else throws and skips
                            // every remaining account field, including the expiry date and the
                            // password flags below.
                            ApUser.DailIn.RemoteAccessPermForCallBack = Convert.ToInt32(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["CALLBACKOPTTION"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ALWAYSCALLBACKTO"].ToString()))
                        {
                            ApUser.DailIn.RemoteAccessPermForAlwaysCallBackTo = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ALWAYSCALLBACKTO"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["VERIFYCALLERID"].ToString()))
                        {
                            ApUser.DailIn.VerifyCallerId = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["VERIFYCALLERID"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["STATICIPADDRESS"].ToString()))
                        {
                            // int.Parse accepts only integer text in the current culture; other
                            // text throws and ends the account section here.
                            ApUser.DailIn.StaticIPAddress = int.Parse(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["STATICIPADDRESS"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["STATICROUTE"].ToString()))
                        {
                            ApUser.DailIn.StaticRouterIPAddress = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["STATICROUTE"].ToString();
                        }
                        // A stored '0' is handled like a blank: both take the else branch and mean
                        // the account has no expiry date.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ACCOUNTEXPIRATIONDATE"].ToString()) && ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ACCOUNTEXPIRATIONDATE"].ToString() != "0")
                        {
                            // The parsed date is moved one day later, so a stored date without a
                            // time becomes midnight at the start of the following day.
                            ApUser.Account.AccountExpireDate = DateTime.Parse(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ACCOUNTEXPIRATIONDATE"].ToString()).AddDays(1);
                        }
                        else
                        {
                            // SetAccountNeverExpire is only written in the no-date case; with a
                            // date present it keeps the value UserAccount started with.
                            ApUser.Account.SetAccountNeverExpire = 0;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["OPT_PASSWORD"].ToString()))
                        {
                            ApUser.Password = ds.Tables["AD_USER_ACCOUNT"].Rows[0]["OPT_PASSWORD"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["PASSWORDNEVEREXP"].ToString()))
                        {
                            // Each of these four flags needs 'True' or 'False' text; a blank gets
                            // an explicit false, but a value such as '1' throws and leaves this
                            // flag and the ones after it at their defaults.
                            ApUser.Account.PasswordNeverExpires = Convert.ToBoolean(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["PASSWORDNEVEREXP"].ToString());
                        }
                        else
                        {
                            ApUser.Account.PasswordNeverExpires = false;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ACCOUNTDISABLE"].ToString()))
                        {
                            ApUser.Account.DisableAccount = Convert.ToBoolean(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["ACCOUNTDISABLE"].ToString());
                        }
                        else
                        {
                            ApUser.Account.DisableAccount = false;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["CANTCHANGEPWD"].ToString()))
                        {
                            ApUser.Account.UserCannotChangePassword = Convert.ToBoolean(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["CANTCHANGEPWD"].ToString());
                        }
                        else
                        {
                            ApUser.Account.UserCannotChangePassword = false;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["MUSTCHANGEPWD"].ToString()))
                        {
                            ApUser.Account.MustChangePasswordNextLogon = Convert.ToBoolean(ds.Tables["AD_USER_ACCOUNT"].Rows[0]["MUSTCHANGEPWD"].ToString());
                        }
                        else
                        {
                            ApUser.Account.MustChangePasswordNextLogon = false;
                        }

                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_CONTACT
                if (ds.Tables["AD_USER_CONTACT"].Rows.Count > 0)
                {
                    try
                    {
                        // The contact section fills three sub-objects from one row: Telephones for
                        // numbers and notes, Address for postal fields and Organization for title,
                        // department, manager and company.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["HOMEPHONE"].ToString()))
                        {
                            ApUser.Telephones.HomePhoneNumber = ds.Tables["AD_USER_CONTACT"].Rows[0]["HOMEPHONE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["PAGER"].ToString()))
                        {
                            ApUser.Telephones.PagerNumber = ds.Tables["AD_USER_CONTACT"].Rows[0]["PAGER"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["MOBILE"].ToString()))
                        {
                            ApUser.Telephones.MobileNumber = ds.Tables["AD_USER_CONTACT"].Rows[0]["MOBILE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["FAX"].ToString()))
                        {
                            ApUser.Telephones.FaxNumber = ds.Tables["AD_USER_CONTACT"].Rows[0]["FAX"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["IPPHONE"].ToString()))
                        {
                            ApUser.Telephones.IPPhoneNumber = ds.Tables["AD_USER_CONTACT"].Rows[0]["IPPHONE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["NOTES"].ToString()))
                        {
                            ApUser.Telephones.Notes = ds.Tables["AD_USER_CONTACT"].Rows[0]["NOTES"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["STREET"].ToString()))
                        {
                            ApUser.Address.StreetAddress = ds.Tables["AD_USER_CONTACT"].Rows[0]["STREET"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["POBOX"].ToString()))
                        {
                            ApUser.Address.PostBox = ds.Tables["AD_USER_CONTACT"].Rows[0]["POBOX"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["CITY"].ToString()))
                        {
                            ApUser.Address.City = ds.Tables["AD_USER_CONTACT"].Rows[0]["CITY"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["STATE"].ToString()))
                        {
                            ApUser.Address.State = ds.Tables["AD_USER_CONTACT"].Rows[0]["STATE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["POSTALCODE"].ToString()))
                        {
                            ApUser.Address.ZIPorPostalCode = ds.Tables["AD_USER_CONTACT"].Rows[0]["POSTALCODE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["COUNTRYNAME"].ToString()))
                        {
                            ApUser.Address.CountryName = ds.Tables["AD_USER_CONTACT"].Rows[0]["COUNTRYNAME"].ToString();
                        }
                        // The country is carried three ways (name, id text and numeric code), each
                        // copied on its own from its column.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["OPT_COUNTRYID"].ToString()))
                        {
                            ApUser.Address.CountryId = ds.Tables["AD_USER_CONTACT"].Rows[0]["OPT_COUNTRYID"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["OPT_COUNTRYCODE"].ToString()))
                        {
                            // OPT_COUNTRYCODE must be integer text or the section stops here,
                            // leaving title, department, manager and company unset.
                            ApUser.Address.CountryCode = Convert.ToInt32(ds.Tables["AD_USER_CONTACT"].Rows[0]["OPT_COUNTRYCODE"].ToString());
                        }
                        else
                        {
                            // A blank country code gets an explicit 0 rather than keeping the
                            // UserAddress default.
                            ApUser.Address.CountryCode = 0;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["TITLE"].ToString()))
                        {
                            ApUser.Organization.Title = ds.Tables["AD_USER_CONTACT"].Rows[0]["TITLE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["DEPARTMENT"].ToString()))
                        {
                            ApUser.Organization.Department = ds.Tables["AD_USER_CONTACT"].Rows[0]["DEPARTMENT"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["MANAGER"].ToString()))
                        {
                            ApUser.Organization.Manager = ds.Tables["AD_USER_CONTACT"].Rows[0]["MANAGER"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_CONTACT"].Rows[0]["COMPANY"].ToString()))
                        {
                            ApUser.Organization.Company = ds.Tables["AD_USER_CONTACT"].Rows[0]["COMPANY"].ToString();
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_EXCH_MBOX
                if (ds.Tables["AD_USER_EXCH_MBOX"].Rows.Count > 0)
                {
                    try
                    {
                        // The server name is checked again further down, where a non-empty value
                        // decides whether mobile and protocol settings are computed at all.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MSEXCHHOMESERVERNAME"].ToString()))
                        {
                            ApUser.ExchGeneral.MailboxServer = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MSEXCHHOMESERVERNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MAILBOXSTORE"].ToString()))
                        {
                            ApUser.ExchGeneral.MailboxStore = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MAILBOXSTORE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MAILALIAS"].ToString()))
                        {
                            ApUser.ExchGeneral.MailAlias = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MAILALIAS"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["TARGETADDRESS"].ToString()))
                        {
                            ApUser.ExchGeneral.ExternalEMailId = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["TARGETADDRESS"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DISPALYNAME"].ToString()))
                        {
                            ApUser.ExchGeneral.SimpleDisplayName = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DISPALYNAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["HIDEFROMEXCHSERVER"].ToString()))
                        {
                            // HIDEFROMEXCHSERVER and the other flag columns in this section need
                            // 'True' or 'False' text; anything else throws and skips every later
                            // mailbox field.
                            ApUser.ExchGeneral.HideFromExchAddrList = Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["HIDEFROMEXCHSERVER"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DEFSTORELIMIT"].ToString()))
                        {
                            ApUser.MailboxSettings.UseDefaultStorageLimits = Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DEFSTORELIMIT"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["WARNINGSTORAGELIMIT"].ToString()))
                        {
                            // The storage limits go through Convert.ToInt32, so text with a
                            // decimal point such as '1.5' throws and skips everything after it,
                            // including the ActiveSync, protocol and address-book values.
                            ApUser.MailboxSettings.WarningStorageLimit = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["WARNINGSTORAGELIMIT"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PROHIBITSEND"].ToString()))
                        {
                            ApUser.MailboxSettings.SendingStorageLimit = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PROHIBITSEND"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PROHIBITSENDRECEIVE"].ToString()))
                        {
                            ApUser.MailboxSettings.SendingReceiveStorageLimit = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PROHIBITSENDRECEIVE"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PERMANENTLYDELETEMESSAGES"].ToString()))
                        {
                            ApUser.MailboxSettings.DontDeleteUntilBackUpExchStore = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["PERMANENTLYDELETEMESSAGES"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["GARBAGECOLLPERIOD"].ToString()))
                        {
                            ApUser.MailboxSettings.KeepDeletedItemsUptoNoOfDays = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["GARBAGECOLLPERIOD"].ToString());
                        }
                        else
                        {
                            ApUser.MailboxSettings.DeletedItemsRetention = 0;
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["SENDINGMSGSIZE"].ToString()))
                        {
                            // The message size limits are parsed to int here, while
                            // ConvertGroupData keeps the group equivalent as text.
                            ApUser.ExchMailFlowSettings.SendingMessageSize = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["SENDINGMSGSIZE"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["RECMSGSIZE"].ToString()))
                        {
                            ApUser.ExchMailFlowSettings.ReceivingMessageSize = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["RECMSGSIZE"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["FROMAUTHUSERONLY"].ToString()))
                        {
                            ApUser.ExchMailFlowSettings.AcceptMsgsFromAuthUsersOnly = Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["FROMAUTHUSERONLY"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["FORWARDMAIL"].ToString()))
                        {
                            // The forwarding target is copied as text, and the flag after it is
                            // set only when DELMSGFORWADANDMAINBOX is non-blank.
                            ApUser.MailboxSettings.ForwardMailsTo = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["FORWARDMAIL"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DELMSGFORWADANDMAINBOX"].ToString()))
                        {
                            ApUser.MailboxSettings.DeliverToForwardAddrAndMainMailbox = Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["DELMSGFORWADANDMAINBOX"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["RECIPIENTLIMITS"].ToString()))
                        {
                            ApUser.MailboxSettings.MaximumRecipents = Convert.ToInt32(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["RECIPIENTLIMITS"].ToString());
                        }
                        #region ActiveSync
                        // Each of the six flags is false when blank and parsed otherwise; a
                        // non-boolean text throws before MobileServices and ProtocolSettings are
                        // assigned, so neither is set for that user.
                        bool EXCHOUTLOOKMOBILE = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHOUTLOOKMOBILE"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHOUTLOOKMOBILE"].ToString());
                        bool EXCHUSERINITSYNC = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHUSERINITSYNC"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHUSERINITSYNC"].ToString());
                        bool EXCHUPTODATE = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHUPTODATE"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHUPTODATE"].ToString());
                        #endregion
                        bool EXCHOUTLOOKWEB = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHOUTLOOKWEB"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHOUTLOOKWEB"].ToString());
                        bool EXCHPOP3 = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHPOP3"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHPOP3"].ToString());
                        bool EXCHIMAP4 = (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHIMAP4"].ToString())) && Convert.ToBoolean(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["EXCHIMAP4"].ToString());
                        // Here the server name is compared with '' only, so a whitespace-only
                        // name, which the earlier IsNullOrWhiteSpace check skipped, still gets
                        // both values computed.
                        if (ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["MSEXCHHOMESERVERNAME"].ToString() != "")
                        {
                            // Example: mobile access on, user sync on and up-to-date off give
                            // MobileServices 1; web, POP3 and IMAP4 all off give three strings
                            // whose second field is 0.
                            ApUser.MailboxFeatures.MobileServices = MobileServices(EXCHOUTLOOKMOBILE, EXCHUSERINITSYNC, EXCHUPTODATE);
                            ApUser.MailboxFeatures.ProtocolSettings = protocolSetting(EXCHOUTLOOKWEB, EXCHPOP3, EXCHIMAP4);
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["SHOW_IN_ADDRESSBOOK"].ToString()))
                        {
                            List<Object> ShowInAddressBook = new List<Object>();
                            // SHOW_IN_ADDRESSBOOK holds ';'-separated entries, and empty pieces
                            // from leading, trailing or doubled separators are dropped; for
                            // example 'a;;b;' yields the two entries 'a' and 'b'.
                            string[] values = ds.Tables["AD_USER_EXCH_MBOX"].Rows[0]["SHOW_IN_ADDRESSBOOK"].ToString().Split(';');
                            foreach (string value in values)
                            {
                                if (!string.IsNullOrWhiteSpace(value))
                                {
                                    ShowInAddressBook.Add(value);
                                }
                            }
                            // Entries keep any surrounding spaces, since only pieces that are
                            // entirely blank are skipped, and the array holds the strings as
                            // objects.
                            ApUser.ExchGeneral.ShowInAddressBook = ShowInAddressBook.ToArray();
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_TERMINAL
                if (ds.Tables["AD_USER_TERMINAL"].Rows.Count > 0)
                {
                    try
                    {
                        // The terminal section copies text columns for profile, drive, path,
                        // program and start folder, and parses every other column as an integer.
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["USERPROFILE"].ToString()))
                        {
                            ApUser.Terminal.UserProfile = ds.Tables["AD_USER_TERMINAL"].Rows[0]["USERPROFILE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTTODRIVE"].ToString()))
                        {
                            ApUser.Terminal.HomeFolderLocalDriveForTerminal = ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTTODRIVE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTTOPATH"].ToString()))
                        {
                            ApUser.Terminal.HomeFolderConnectionPathForTerminal = ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTTOPATH"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ALLOWLOGONTERMINALSERVER"].ToString()))
                        {
                            // The integer settings are passed on as stored with no range check, so
                            // whatever number the table holds reaches the Terminal object.
                            ApUser.Terminal.AllowLogonToTerminalServer = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ALLOWLOGONTERMINALSERVER"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["PROGARMFILENAME"].ToString()))
                        {
                            ApUser.Terminal.ProgramToStartWhenLogon = ds.Tables["AD_USER_TERMINAL"].Rows[0]["PROGARMFILENAME"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["STARTIN"].ToString()))
                        {
                            ApUser.Terminal.TerminalServicesWorkDirectory = ds.Tables["AD_USER_TERMINAL"].Rows[0]["STARTIN"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTCLIENTDRIVESATLOGON"].ToString()))
                        {
                            ApUser.Terminal.ConnectClientDrivesAtLogon = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTCLIENTDRIVESATLOGON"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTCLIENTPRINTERSATLOGON"].ToString()))
                        {
                            ApUser.Terminal.ConnectClientPrintersAtLogon = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTCLIENTPRINTERSATLOGON"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["DEFAULTTOMAINPRINTER"].ToString()))
                        {
                            ApUser.Terminal.DefaultToMainPrinter = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["DEFAULTTOMAINPRINTER"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ENDDISCONNECTEDSESSION"].ToString()))
                        {
                            // The three session time limits are copied as stored numbers with no
                            // unit conversion.
                            ApUser.Terminal.MaxSessionDisconnectTime = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ENDDISCONNECTEDSESSION"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ACTIVESESSIONLIMIT"].ToString()))
                        {
                            ApUser.Terminal.MaxSessionConnectionTime = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ACTIVESESSIONLIMIT"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["IDLESESSIONLIMIT"].ToString()))
                        {
                            ApUser.Terminal.IdleSessionTimeLimit = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["IDLESESSIONLIMIT"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTIONBROKEN"].ToString()))
                        {
                            ApUser.Terminal.BrokenConnectionAction = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["CONNECTIONBROKEN"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ALLOWRECONNECTION"].ToString()))
                        {
                            ApUser.Terminal.ReconnectionAction = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ALLOWRECONNECTION"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ENABLEREMOTE"].ToString()))
                        {
                            ApUser.Terminal.EnableRemoteControl = Convert.ToInt32(ds.Tables["AD_USER_TERMINAL"].Rows[0]["ENABLEREMOTE"].ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_OTHER_SETTINGS
                if (ds.Tables["AD_USER_OTHER_SETTINGS"].Rows.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLELOC"].ToString()))
                        {
                            // The LCS flags need 'True' or 'False' text, and a blank column leaves
                            // the property at its UserLCS default.
                            ApUser.LiveCommServer.EnalbeLOCForThisUser = Convert.ToBoolean(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLELOC"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["SERVERPOOL"].ToString()))
                        {
                            ApUser.LiveCommServer.LOCServerPool = ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["SERVERPOOL"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLEFEDARATION"].ToString()))
                        {
                            ApUser.LiveCommServer.LOCEnableFederation = Convert.ToBoolean(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLEFEDARATION"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLEREMOTEUSERACCESS"].ToString()))
                        {
                            ApUser.LiveCommServer.LOCEnableRemoteUserAccess = Convert.ToBoolean(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ENABLEREMOTEUSERACCESS"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["DEVICE_URI"].ToString()))
                        {
                            ApUser.LiveCommServer.LOCDeviceURI = ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["DEVICE_URI"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["DEVICE_URI"].ToString()))
                        {
                            ApUser.LiveCommServer.LOCRemoteCallControlURI = ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["DEVICE_URI"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ARCHIVINGSETTING"].ToString()))
                        {
                            // ARCHIVINGSETTING is the only integer column in this section, and
                            // non-integer text throws here after the other fields have been set.
                            ApUser.LiveCommServer.LOCArchieveSettings = Convert.ToInt32(ds.Tables["AD_USER_OTHER_SETTINGS"].Rows[0]["ARCHIVINGSETTING"].ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion
                #region Set AD_USER_CUSTATTR
                if (ds.Tables["AD_USER_CUSTATTR"].Rows.Count > 0)
                {
                    try
                    {
                        // Each row adds one entry keyed by ATTR_NAME, and ATTR_VALUE is passed as
                        // the raw column object rather than text, so a null column arrives as
                        // DBNull.
                        foreach (DataRow dr in ds.Tables["AD_USER_CUSTATTR"].Rows)
                        {
                            ApUser.Guid = new Guid(ds.Tables["AD_USER_CUSTATTR"].Rows[0]["USER_ID"].ToString());
                            ApUser.CustomAttributes.Add(dr["ATTR_NAME"].ToString(), dr["ATTR_VALUE"]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                #endregion
                #region Set AD_USER_LIST
                // AD_USER_LIST holds many rows split by USER_TYPE_OPT: 1 for group paths, 2 for
                // accept-only-from and 3 for accept-except-from; rows with any other code are
                // ignored.
                if (ds.Tables["AD_USER_LIST"].Rows.Count > 0)
                {
                    try
                    {
                        // DataTable.Select returns an empty array when no row matches, so each
                        // list below is assigned an array, possibly of length 0, rather than being
                        // left unset.
                        DataRow[] DrGroup = ds.Tables["AD_USER_LIST"].Select("USER_TYPE_OPT=1");
                        DataRow[] DrAcceptMessageOnlyFrom = ds.Tables["AD_USER_LIST"].Select("USER_TYPE_OPT=2");
                        DataRow[] DrAcceptMessageExceptFrom = ds.Tables["AD_USER_LIST"].Select("USER_TYPE_OPT=3");
                        // Each array is sized from its Select result, so the loops fill every slot
                        // with the USER_PATH text of one row, in the order Select returns them.
                        object[] GroupArray = new object[DrGroup.Length];
                        object[] AcceptMessageOnlyFromArray = new object[DrAcceptMessageOnlyFrom.Length];
                        object[] AcceptMessageExceptFromArray = new object[DrAcceptMessageExceptFrom.Length];
                        for (int i = 0; i < DrGroup.Length; i++)
                        {
                            GroupArray[i] = DrGroup[i]["USER_PATH"].ToString();
                        }
                        // Groups is assigned before the other two loops run, so a failure in a
                        // later loop still leaves the group list in place.
                        ApUser.Groups = GroupArray;
                        for (int i = 0; i < DrAcceptMessageOnlyFrom.Length; i++)
                        {
                            AcceptMessageOnlyFromArray[i] = DrAcceptMessageOnlyFrom[i]["USER_PATH"].ToString();
                        }
                        ApUser.ExchMailFlowSettings.AcceptMsgsOnlyFrom = AcceptMessageOnlyFromArray;
                        for (int i = 0; i < DrAcceptMessageExceptFrom.Length; i++)
                        {
                            AcceptMessageExceptFromArray[i] = DrAcceptMessageExceptFrom[i]["USER_PATH"].ToString();
                        }
                        // The two accept lists live on ExchMailFlowSettings, matching where
                        // ConvertGroupData puts its equivalents on ExchangeSettings.
                        ApUser.ExchMailFlowSettings.AcceptMsgsExceptFrom = AcceptMessageExceptFromArray;
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                #endregion

                // The profile picture is read through a separate database query, after all the
                // tables in ds.
                // Single quotes are doubled so that the id stays inside the SQL string literal.
                // This reads AD_USER row 0 again. With no user row it throws, and the outer catch
                // returns the user without a picture.
                string sql = QueryHelper.GetQuery("GET_PROFILE_PIC", "USER_GUID='" + ds.Tables["AD_USER"].Rows[0]["USER_ID"].ToString().Replace("'", "''") + "'");
                // Only table 0 of the returned set is read, and only its first row matters.
                DataTable dataTable = DBAccess.GetDataSet(sql).Tables[0];
                if (dataTable.Rows.Count > 0)
                {
                    // The column value is cast directly, so it must already be a byte array; a
                    // DBNull there makes the cast throw, the outer catch logs it, and the user
                    // comes back without a picture.
                    ApUser.ProfileImage = (byte[])dataTable.Rows[0]["PROFILE_PICTURE"];
                }

                // Reaching this return means the picture step also completed without error.
                return ApUser;
            }
            catch (Exception ex)
            {
                SoldeVik.Logger.LogError.Publish(ex);
            }
            // Reached only after the outer catch has logged an error; the same non-null instance
            // is returned, partially filled, so the result alone does not show that a failure
            // happened.
            return ApUser;
        }



        #endregion

        #region Convert Group Data to Group Object
        /// <summary>
        /// Mirrors the user conversion for the tables AD_GROUP, AD_GROUP_GENERAL, AD_GROUP_EXCHANGE
        /// and AD_GROUP_LIST. DomainId comes from the domianID argument, not from the data, and an
        /// error outside the section handlers ends conversion with the group returned as filled so
        /// far.
        /// </summary>
        public Group ConvertGroupData(DataSet ds, int domianID)
        {
            // Both sub-objects are attached before the try, so the sections can write through
            // ApGroup.ExchangeSettings and ApGroup.AccountProperties directly.
            Group ApGroup = new Group();
            GroupExchangeMail exchangeSettings = new GroupExchangeMail();
            GroupAccountProperties accountProperties = new GroupAccountProperties();
            ApGroup.ExchangeSettings = exchangeSettings;
            ApGroup.AccountProperties = accountProperties;
            try
            {
                if (ds.Tables["AD_GROUP"].Rows.Count > 0)
                {
                    try
                    {
                        // A blank or malformed GROUP_ID throws here, so Name, ContainerGuid and
                        // even the DomainId from the argument stay unset.
                        ApGroup.Guid = new Guid(ds.Tables["AD_GROUP"].Rows[0]["GROUP_ID"].ToString());
                        ApGroup.Name = string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP"].Rows[0]["GROUP_NAME"].ToString()) ? "" : ds.Tables["AD_GROUP"].Rows[0]["GROUP_NAME"].ToString();
                        // Blank or null container text becomes '' rather than being left at the
                        // Group default.
                        ApGroup.ContainerGuid = string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP"].Rows[0]["CONTAINER"].ToString()) ? "" : ds.Tables["AD_GROUP"].Rows[0]["CONTAINER"].ToString();
                        ApGroup.DomainId = domianID;
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                // The general section copies the four text fields first and only then works out
                // the group type from the flags.
                if (ds.Tables["AD_GROUP_GENERAL"].Rows.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["EMAIL"].ToString()))
                        {
                            ApGroup.Mail = ds.Tables["AD_GROUP_GENERAL"].Rows[0]["EMAIL"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["DESCRIPTION"].ToString()))
                        {
                            ApGroup.Description = ds.Tables["AD_GROUP_GENERAL"].Rows[0]["DESCRIPTION"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["NOTE"].ToString()))
                        {
                            ApGroup.Notes = ds.Tables["AD_GROUP_GENERAL"].Rows[0]["NOTE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["MANAGEDBY"].ToString()))
                        {
                            ApGroup.ManagedBy = ds.Tables["AD_GROUP_GENERAL"].Rows[0]["MANAGEDBY"].ToString();
                        }

                        // These five flags have no blank check: a blank or non-boolean value
                        // throws, GroupType stays unset, and Mail, Description, Notes and
                        // ManagedBy above keep the values already copied.
                        bool isDistribtion = Convert.ToBoolean(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["ISDISTRIBUTION"].ToString());
                        bool isDomainLocal = Convert.ToBoolean(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["ISDOMAINLOCAL"].ToString());
                        bool isGlobal = Convert.ToBoolean(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["ISGLOBAL"].ToString());
                        bool isSecurity = Convert.ToBoolean(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["ISSECURITY"].ToString());
                        bool isUniversal = Convert.ToBoolean(ds.Tables["AD_GROUP_GENERAL"].Rows[0]["ISUNIVERSAL"].ToString());
                        // Example: ISSECURITY and ISGLOBAL 'True' with the other three 'False'
                        // gives GroupType '-2147483646'.
                        ApGroup.GroupType = grouptype(isDistribtion, isDomainLocal, isGlobal, isSecurity, isUniversal);
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                // In the Exchange section a blank column leaves the matching GroupExchangeMail
                // property at its default, as in the user sections.
                if (ds.Tables["AD_GROUP_EXCHANGE"].Rows.Count > 0)
                {
                    try
                    {
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILALIAS"].ToString()))
                        {
                            ApGroup.ExchangeSettings.MailAlias = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILALIAS"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["SIMPLEDISPLAYNAME"].ToString()))
                        {
                            // The same text fills DisplayName, and DisplayNamePrintable gets it
                            // with every underscore removed; for example 'Sales_Team_EU' becomes
                            // 'SalesTeamEU'.
                            ApGroup.DisplayName = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["SIMPLEDISPLAYNAME"].ToString();
                            ApGroup.ExchangeSettings.DisplayNamePrintable = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["SIMPLEDISPLAYNAME"].ToString().Replace("_", "");
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["EXTERNALEMAIL"].ToString()))
                        {
                            ApGroup.ExchangeSettings.ExternalMail = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["EXTERNALEMAIL"].ToString();
                            // ProxyAddress is replaced by a one-entry array holding 'SMTP:'
                            // followed by the external address text, so any earlier proxy values
                            // on the object are dropped.
                            ApGroup.ExchangeSettings.ProxyAddress = new object[] { "SMTP:" + ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["EXTERNALEMAIL"].ToString() };
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILSTORE"].ToString()))
                        {
                            ApGroup.ExchangeSettings.MailboxStore = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILSTORE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILSERVER"].ToString()))
                        {
                            ApGroup.ExchangeSettings.MailServer = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["MAILSERVER"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["HIDEFROMEXCH"].ToString()))
                        {
                            ApGroup.ExchangeSettings.HideFromExchAddrList = Convert.ToBoolean(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["HIDEFROMEXCH"].ToString());
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["RECMSGSIZE"].ToString()))
                        {
                            // The receiving size is kept as text here, while the user conversion
                            // parses its equivalent to an int.
                            ApGroup.ExchangeSettings.ReceivingMessageSize = ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["RECMSGSIZE"].ToString();
                        }
                        if (!string.IsNullOrWhiteSpace(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["FROMAUTHUSERONLY"].ToString()))
                        {
                            ApGroup.ExchangeSettings.AcceptMsgsFromAuthUsersOnly = Convert.ToBoolean(ds.Tables["AD_GROUP_EXCHANGE"].Rows[0]["FROMAUTHUSERONLY"].ToString());
                        }
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
                // AD_GROUP_LIST rows are split by GROUP_TYPE_OPT: 1 for members, 2 for member-of,
                // 3 for accept-only-from and 4 for accept-except-from, with GROUP_PATH as the
                // value; other codes are ignored.
                if (ds.Tables["AD_GROUP_LIST"].Rows.Count > 0)
                {
                    try
                    {
                        DataRow[] DrMembers = ds.Tables["AD_GROUP_LIST"].Select("GROUP_TYPE_OPT=1");
                        DataRow[] DrMemberOf = ds.Tables["AD_GROUP_LIST"].Select("GROUP_TYPE_OPT=2");
                        DataRow[] DrAcceptMessageOnlyFrom = ds.Tables["AD_GROUP_LIST"].Select("GROUP_TYPE_OPT=3");
                        DataRow[] DrAcceptMessageExceptFrom = ds.Tables["AD_GROUP_LIST"].Select("GROUP_TYPE_OPT=4");
                        // Each array is sized from its Select result, which is empty but not null
                        // when nothing matches, so every list ends up assigned, possibly with
                        // length 0.
                        object[] MembersArray = new object[DrMembers.Length];
                        object[] MemberOfArray = new object[DrMemberOf.Length];
                        object[] AcceptMessageOnlyFromArray = new object[DrAcceptMessageOnlyFrom.Length];
                        object[] AcceptMessageExceptFromArray = new object[DrAcceptMessageExceptFrom.Length];
                        for (int i = 0; i < DrMembers.Length; i++)
                        {
                            MembersArray[i] = DrMembers[i]["GROUP_PATH"].ToString();
                        }
                        // Each list is assigned as soon as its loop finishes, so an error in a
                        // later loop leaves the earlier lists in place.
                        ApGroup.Members = MembersArray;
                        for (int i = 0; i < DrMemberOf.Length; i++)
                        {
                            MemberOfArray[i] = DrMemberOf[i]["GROUP_PATH"].ToString();
                        }
                        ApGroup.MemberOf = MemberOfArray;
                        for (int i = 0; i < DrAcceptMessageOnlyFrom.Length; i++)
                        {
                            AcceptMessageOnlyFromArray[i] = DrAcceptMessageOnlyFrom[i]["GROUP_PATH"].ToString();
                        }
                        ApGroup.ExchangeSettings.AcceptMsgsOnlyFrom = AcceptMessageOnlyFromArray;
                        for (int i = 0; i < DrAcceptMessageExceptFrom.Length; i++)
                        {
                            AcceptMessageExceptFromArray[i] = DrAcceptMessageExceptFrom[i]["GROUP_PATH"].ToString();
                        }
                        ApGroup.ExchangeSettings.AcceptMsgsExceptFrom = AcceptMessageExceptFromArray;
                    }
                    catch (Exception ex)
                    {
                        SoldeVik.Logger.LogError.Publish(ex);
                    }
                }
            }
            catch { }
            // ApGroup is returned in every case, including after an error, so callers always get a
            // non-null group.
            return ApGroup;
        }
        #endregion

        #region Convert Computer Data to Computer Object
        /// <summary>
        /// Reads only row 0 of AD_OBJECT_DELETE. Unlike the user and group conversions there is no
        /// try/catch, so a missing or empty table, a bad GUID or a non-integer DOMAIN_ID throws
        /// straight to the caller.
        /// </summary>
        public Computer ConvertComputerDSToObject(DataSet ds)
        {
            Computer computer = new Computer();
            // new Guid throws FormatException for blank or malformed OBJECT_GUID text, before
            // DomainId or Name is set.
            computer.Guid = new Guid(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_GUID"].ToString());
            // Convert.ToInt32 throws on the empty text a null DOMAIN_ID produces, so the column
            // must hold an integer.
            computer.DomainId = Convert.ToInt32(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["DOMAIN_ID"].ToString());
            // A null OBJECT_NAME becomes '' through DBNull.ToString(), so Name is never set to
            // null here.
            computer.Name = ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_NAME"].ToString();
            return computer;
        }
        #endregion

        #region Convert OU Data to OU Object

        /// <summary>
        /// Uses the same three AD_OBJECT_DELETE columns and the same failure behaviour as
        /// ConvertComputerDSToObject, producing an OU instead.
        /// </summary>
        public OU ConvertOUDSToObject(DataSet ds)
        {
            OU ou = new OU();
            // A malformed OBJECT_GUID throws here before the domain id or name is read.
            ou.Guid = new Guid(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_GUID"].ToString());
            ou.DomainId = Convert.ToInt32(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["DOMAIN_ID"].ToString());
            ou.Name = ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_NAME"].ToString();
            return ou;
        }
        #endregion

        #region Convert GPO Data to GPO Object

        /// <summary>
        /// Follows the computer and OU conversions except that OBJECT_NAME goes to DisplayName
        /// instead of Name.
        /// </summary>
        public GPO ConvertGpoDSToObject(DataSet ds)
        {
            GPO gp = new GPO();
            // As in the other two conversions, GUID and domain id failures throw to the caller,
            // with no logging.
            gp.Guid = new Guid(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_GUID"].ToString());
            gp.DomainId = Convert.ToInt32(ds.Tables["AD_OBJECT_DELETE"].Rows[0]["DOMAIN_ID"].ToString());
            gp.DisplayName = ds.Tables["AD_OBJECT_DELETE"].Rows[0]["OBJECT_NAME"].ToString();
            return gp;
        }
        #endregion
    }
}
