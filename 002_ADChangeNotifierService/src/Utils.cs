/*
 * Helpers for a service that reports changes to directory objects: they turn a changed entry's
 * attributes into readable text, pick apart LDAP paths, build empty report tables and map small
 * setting codes to words. ChangedDetails and SpecialCaseAttr do most of the work and share the
 * same attribute rules. Both read friendly attribute names from Rpt_Attributes.xml through
 * Get_Rpt_Attributes, and both call IsAccountActive and GroupScope. SpecialCaseAttr also writes
 * the static memberChanged flag, which callers read through grp_member, so that flag only means
 * something after a SpecialCaseAttr call. Group member lookups build their LDAP filter from a
 * group name run through EscapeLdapFilterValue.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Text;
using System.Data;
using System.Net.Mail;
using System.IO;
using System.Collections;
using System.Management;
using Microsoft.Win32;
using System.DirectoryServices.Protocols;
using System.Security.Principal;

namespace ADChangeNotifierService
{
    /// <summary>
    /// Holds no instance state. The only field is static, so every instance shares the
    /// member-change flag.
    /// </summary>
    class Utils
    {

        /// <summary>
        /// Bit values of the userAccountControl flag word. Of these, the shown code only tests
        /// UF_ACCOUNTDISABLE, in IsAccountActive; the rest are available for other bit tests.
        /// </summary>
        internal enum ADAccountOptions
        {
            UF_TEMP_DUPLICATE_ACCOUNT = (0x0100),
            UF_NORMAL_ACCOUNT = (0x0200),
            UF_INTERDOMAIN_TRUST_ACCOUNT = (0x0800),
            UF_WORKSTATION_TRUST_ACCOUNT = (0x1000),
            UF_SERVER_TRUST_ACCOUNT = (0x2000),
            UF_DONT_EXPIRE_PASSWD = (0x10000),
            UF_SCRIPT = 0x0001,
            UF_ACCOUNTDISABLE = 0x0002,
            UF_HOMEDIR_REQUIRED = 0x0008,
            UF_LOCKOUT = 0x0010,
            UF_PASSWD_NOTREQD = 0x0020,
            UF_PASSWD_CANT_CHANGE = 0x0040,
            UF_ACCOUNT_LOCKOUT = 0x0010,
            UF_ENCRYPTED_TEXT_PASSWORD_ALLOWED = 0x0080
        }

        /// <summary>
        /// Scope bits inside a group's groupType value. GroupScope masks against these; the sign
        /// bit, which marks security groups, is tested separately in the attribute formatters.
        /// </summary>
        internal enum ADGroupScopeOptions
        {
            ConstADS_GROUP_TYPE_GLOBAL_GROUP = 2,
            ConstADS_GROUP_TYPE_LOCAL_GROUP = 4,
            ConstADS_GROUP_TYPE_UNIVERSAL_GROUP = 8
        }

        /// <summary>
        /// Static and shared by all Utils instances. SpecialCaseAttr clears it at the start of each
        /// call and sets it when any attribute's display name contains "member", so grp_member
        /// reports only on the most recent call, from whichever instance made it.
        /// </summary>
        private static bool memberChanged;
        /// <summary>
        /// grp_member
        /// </summary>
        public static bool grp_member
        {
            get
            {
                return memberChanged;
            }
            set
            {
                memberChanged = value;
            }
        }

        /// <summary>
        /// Returns the distinguished names from the member attribute of every group whose
        /// sAMAccountName matches, searching under the given entry. If several groups match, their
        /// members are appended in the order the search returns them, and duplicates are kept.
        /// </summary>
        public ArrayList GetMembersArray(string groupname, DirectoryEntry entry)
        {

            ArrayList members = new ArrayList();

            DirectorySearcher mySearcher = new DirectorySearcher(entry);
            // The group name is escaped before it goes into the filter, so characters such as '*'
            // or '(' are matched literally and can't widen or break the filter.
            mySearcher.Filter = "(&(objectClass=group)(SAMACCOUNTNAME=" + EscapeLdapFilterValue(groupname) + "))";
            // FindAll runs the search at once. The returned collection holds unmanaged resources,
            // which is why it is disposed before the method returns.
            SearchResultCollection result = mySearcher.FindAll();

            foreach (SearchResult sr in result)
            {
                for (int i = 0; i < sr.Properties["member"].Count; i++)
                {
                    members.Add(sr.Properties["member"][i].ToString());
                }
            }
            // Dispose runs only on the normal path; if reading a property throws, the collection
            // is left for the finalizer.
            result.Dispose();
            return members;
        }

        /// <summary>
        /// Builds an empty table with one string column per attribute name, in array order, for
        /// callers to fill with rows. An empty array gives a table with no columns.
        /// </summary>
        public DataTable GetReportTable(string[] attrArray)
        {
            DataTable dtReportTable = new DataTable();

            foreach (string sAttr in attrArray)
            {
                // DataColumnCollection.Add throws DuplicateNameException if a name appears twice,
                // and column names compare without regard to case by default, so "Mail" and "mail"
                // clash.
                dtReportTable.Columns.Add(sAttr, typeof(string));
            }

            return dtReportTable;
        }

        /// <summary>
        /// Same as the array overload, for names held in an ArrayList.
        /// </summary>
        public DataTable GetReportTable(ArrayList attrArray)
        {
            DataTable dtReportTable = new DataTable();

            // The foreach casts each element to string, so any element that isn't a string throws
            // InvalidCastException before the table is returned.
            foreach (string sAttr in attrArray)
            {
                dtReportTable.Columns.Add(sAttr, typeof(string));
            }

            return dtReportTable;
        }

        public string DomainFromEntryPath(string entryPath)
        {
            #region Process the entryPath
            string domain = string.Empty;
            if (!string.IsNullOrEmpty(entryPath) && entryPath.Contains("DC="))
            {
                // Everything from the first "DC=" to the end is kept, so the DC parts have to be
                // the last parts of the path for the result to be a clean domain name.
                string dcComponents = entryPath.Substring(entryPath.IndexOf("DC="));
                domain = dcComponents.Replace("DC=", "").Replace(",", ".");
            }
            return domain;
            #endregion
        }

        public string DomainController(string entryPath)
        {
            #region Process the entryPath
            string server = string.Empty;
            if (!string.IsNullOrEmpty(entryPath) && entryPath.Contains("LDAP://"))
            {
                server = entryPath.Replace("LDAP://", "");
                server = server.Substring(0, server.IndexOf("/"));
            }
            return server;
            #endregion
        }

        /// <summary>
        /// Writes "Enabled" or "Disabled" into the HTTP, POP3 or IMAP4 column of the row when the
        /// protocol string matches one of the six exact strings below. Any other string, or a row
        /// whose table lacks the column, leaves the row unchanged. Each call handles one string, so
        /// callers loop over the values themselves.
        /// </summary>
        public void ProtocolStatus(string protocol, DataRow dr)
        {
            switch (protocol)
            {
                case "HTTP§0§1§§§§§§":
                    // The column check lets the same code fill tables built with only some of the
                    // protocol columns.
                    if (dr.Table.Columns.Contains("HTTP"))
                        dr["HTTP"] = "Disabled";
                    break;
                case "HTTP§1§1§§§§§§":
                    if (dr.Table.Columns.Contains("HTTP"))
                        dr["HTTP"] = "Enabled";
                    break;
                case "POP3§1§1§4§ISO-8859-1§0§§§":
                    if (dr.Table.Columns.Contains("POP3"))
                        dr["POP3"] = "Enabled";
                    break;
                case "POP3§0§1§4§ISO-8859-1§0§§§":
                    if (dr.Table.Columns.Contains("POP3"))
                        dr["POP3"] = "Disabled";
                    break;
                case "IMAP4§1§1§4§ISO-8859-1§0§1§0§0":
                    if (dr.Table.Columns.Contains("IMAP4"))
                        dr["IMAP4"] = "Enabled";
                    break;
                case "IMAP4§0§1§4§ISO-8859-1§0§1§0§0":
                    if (dr.Table.Columns.Contains("IMAP4"))
                        dr["IMAP4"] = "Disabled";
                    break;
            }
        }

        /// <summary>
        /// Same conversion as DomainFromEntryPath, but for a DirectoryEntry's Path. A null entry
        /// gives an empty string.
        /// </summary>
        private string LdapDomain(DirectoryEntry entry)
        {
            #region Take DC component from DirectoryEntry
            string domain = string.Empty;
            if (entry != null)
            {
                string entryPath = entry.Path;
                // The path is not checked for "DC=". Without it, IndexOf returns -1 and
                // Substring(-1) throws ArgumentOutOfRangeException.
                domain = entryPath.Substring(entryPath.IndexOf("DC="));
                domain = domain.Replace("DC=", "").Replace(",", ".");
            }
            return domain;
            #endregion
        }

        /// <summary>
        /// Builds a readable OU chain from a distinguished name, top-level OU first. For example,
        /// "CN=Bob,OU=Team,OU=Sales,DC=corp,DC=local" becomes "Sales/Team". A path with no "OU="
        /// gives "--".
        /// </summary>
        public string OUNameFromPath(string path)
        {
            string OUnameColl = string.Empty;

            if (path.Contains("OU="))
            {
                path = path.Substring(path.IndexOf("OU="));

                // Cuts at the first ",DC=" and removes every "OU=" prefix. A path that has "OU="
                // but no ",DC=" makes IndexOf return -1, and Substring throws.
                path = path.Substring(0, path.IndexOf(",DC=")).Replace("OU=", "");
                #region Split the string with "/" seperator and build membername with "/" seperator
                string[] arrPath = path.Split(',');
                if (arrPath.Length > 1)
                {
                    OUnameColl = "";
                    // Walks the comma-separated parts backwards, because a DN lists the innermost
                    // OU first while the output reads from the top down. The trailing "/" added in
                    // each pass is trimmed on return.
                    for (int intPathArray = arrPath.Length - 1; intPathArray >= 0; intPathArray--)
                    {
                        OUnameColl = OUnameColl + arrPath[intPathArray] + "/";
                    }
                }
                else
                {
                    OUnameColl = path;
                }
                #endregion
            }
            else
            {
                // Marks an object that sits in no OU, for example in a CN container directly under
                // the domain.
                OUnameColl = "--";
            }
            // TrimEnd strips only the separator added by the loop. A single OU name such as
            // "Sales" passes through unchanged.
            return OUnameColl.TrimEnd('/');

        }

        /// <summary>
        /// Returns local midnight of the day noOfDays before today. For example, noOfDays = 7 gives
        /// 00:00 seven days ago, and 0 gives today at 00:00. A negative count moves forward
        /// instead.
        /// </summary>
        public DateTime GetDate(int noOfDays)
        {
            DateTime curDate = DateTime.Now.Date;
            // Formats the value with the current culture and parses it back with the same culture.
            // The result is again midnight of today, so the following AddDays keeps the time at
            // 00:00.
            curDate = DateTime.Parse((curDate).ToString());
            curDate = curDate.AddDays(-noOfDays);
            return curDate;
        }

        /// <summary>
        /// Formats a DateTime as an LDAP generalized-time string, yyyyMMddHHmm, then "00.0Z". For
        /// example, month 3, day 7, 09:05 gives year + "0307090500.0Z". Seconds are always written
        /// as "00", and the year is written as is, with no padding.
        /// </summary>
        public string ToADDateString(DateTime date)
        {
            string year = date.Year.ToString();
            int iMonth = date.Month;
            int iDay = date.Day;
            int iHour = date.Hour;
            int iMinute = date.Minute;
            StringBuilder sb = new StringBuilder();
            sb.Append(year);
            // Each part below 10 gets a leading zero, so month, day, hour and minute always take
            // two digits and the string keeps a fixed layout.
            if (iMonth < 10) sb.Append("0");
            sb.Append(iMonth.ToString());
            if (iDay < 10) sb.Append("0");
            sb.Append(iDay.ToString());
            if (iHour < 10) sb.Append("0");
            sb.Append(iHour.ToString());
            if (iMinute < 10) sb.Append("0");
            sb.Append(iMinute.ToString());
            // A constant seconds field plus a fractional ".0" and "Z" complete the
            // generalized-time format that LDAP filters on whenChanged-style attributes expect.
            sb.Append("00.0Z");
            return sb.ToString();
        }

        /// <summary>
        /// Describes one changed directory object as a flat "Name: value, Name: value, " string. It
        /// walks every attribute name in the protocol-level search result, looks up a friendly
        /// name, and formats the value by attribute type, sometimes reading from the matching ADSI
        /// DirectoryEntry instead. A failure on any single attribute drops only that attribute. The
        /// result keeps its trailing ", ".
        /// </summary>
        public StringBuilder ChangedDetails(SearchResultEntry entry,DirectoryEntry dentry)
        {
            string value = string.Empty;
            string displayName = string.Empty;
            StringBuilder details = new StringBuilder();

            // The XML mapping is read from disk on every call and outside the try, so a missing or
            // malformed Rpt_Attributes.xml throws out of this method before any attribute is
            // handled.
            DataSet rptAttributesDataSet = Get_Rpt_Attributes();
            
            foreach (string attributeName in entry.Attributes.AttributeNames)
            {
                // Looks up a friendly label by the LDAP attribute name. Single quotes are doubled
                // so that a name containing "'" can't end the DataTable.Select string literal
                // early. With no match, the raw attribute name is shown.
                DataRow[] aDrows= rptAttributesDataSet.Tables[0].Select("ATTRIBUTE_VALUE='" + attributeName.Replace("'", "''") + "'");
                if(aDrows.Length>0)
                   displayName = aDrows[0]["ATTRIBUTE_TEXT"].ToString();
                else
                displayName = attributeName;
                // Each attribute is formatted inside its own try, so one bad cast or missing value
                // skips only that attribute and the loop moves on to the next one.
                try
                {
                    // The switch matches in lower case, because attribute names from the server
                    // may arrive with any casing, such as objectSid.
                    switch (attributeName.ToLower())
                    {
                        case "objectsid":
                            // Turns the binary SID, starting at offset 0, into its S-1-... text
                            // form.
                            SecurityIdentifier identifer = new SecurityIdentifier((byte[])entry.Attributes["objectsid"][0], 0);
                            value = identifer.ToString();
                            break;
                        case "objectclass":
                            // objectClass has several values, and only the last one is shown.
                            value = entry.Attributes["objectclass"][entry.Attributes["objectclass"].Count - 1].ToString();
                            break;
                        case "whencreated":
                            // The creation time is read from the DirectoryEntry property cache,
                            // parsed from its string form and then made local. ToLocalTime treats
                            // a parsed value whose Kind is Unspecified as UTC.
                            DateTime createDt = Convert.ToDateTime(dentry.Properties["whencreated"].Value.ToString());
                            DateTime localDt = createDt.ToLocalTime();
                            value = localDt.ToString();
                            break;
                        case "whenchanged":
                            DateTime createDt1 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                            DateTime localDt1 = createDt1.ToLocalTime();
                            value = localDt1.ToString();
                            break;
                        case "schedule":
                            byte[] scheduler;
                            // Binary values are shown as each byte's decimal digits joined with no
                            // separator. For example, bytes {1, 20, 3} give "1203", so this is
                            // only a rough marker that the value changed.
                            scheduler = (byte[])entry.Attributes["schedule"][0];
                            for (int i = 0; i < scheduler.Length; i++)
                            {
                                value = value + scheduler[i].ToString();
                            }
                            break;
                        case "dnsrecord":
                            byte[] dnsRecord;
                            dnsRecord = (byte[])entry.Attributes["dnsrecord"][0];
                            for (int i = 0; i < dnsRecord.Length; i++)
                            {
                                value = value + dnsRecord[i].ToString();
                            }
                            break;
                        case "objectguid":
                            Guid objectGUID = new Guid((byte[])entry.Attributes["objectguid"][0]);
                            value = objectGUID.ToString();
                            break;
                        case "parentguid":
                            Guid parentGUID = new Guid((byte[])entry.Attributes["parentguid"][0]);
                            value = parentGUID.ToString();
                            break;
                        case "useraccountcontrol":
                            // userAccountControl is reduced to "Enabled" or "Disabled" from the
                            // disable bit alone, and every other flag is ignored.
                            value = IsAccountActive(Convert.ToInt32(entry.Attributes["useraccountcontrol"][0])).ToString();
                            break;
                        case "lastlogon":
                            // These attributes hold FILETIME counts, in 100-nanosecond units since
                            // 1601. The values 0 and long.MaxValue are both treated as "no time
                            // set" and shown as "Never", and any other value is converted to local
                            // time. The checks compare string forms.
                            if (entry.Attributes["lastlogon"][0].ToString() != "0")
                            {
                                if (entry.Attributes["lastlogon"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["lastlogon"][0]))).ToString();
                                else
                                    value = "Never";
                            }
                            else
                            {
                                value = "Never";
                            }
                            break;
                        case "lastlogoff":
                            if (entry.Attributes["lastlogoff"][0].ToString() != "0")
                            {
                                if (entry.Attributes["lastlogoff"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["lastlogoff"][0]))).ToString();
                                else
                                    value = "Never";
                            }
                            else
                            {
                                value = "Never";
                            }
                            break;
                        case "accountexpires":
                            // accountExpires arrives through ADSI as a COM LargeInteger split into
                            // two 32-bit halves, so it is read from the DirectoryEntry rather than
                            // from the search result.
                            ActiveDs.LargeInteger objLargeInteger = (ActiveDs.LargeInteger)dentry.Properties["accountexpires"].Value;
                            if ((objLargeInteger == null) || (objLargeInteger.HighPart == 0) || (objLargeInteger.LowPart == 0))
                            {
                                value = "Never";
                            }
                            else if ((objLargeInteger.HighPart == int.MaxValue) && (objLargeInteger.LowPart == -1))
                            {
                                value = "Never";
                            }
                            else
                            {
                                // LowPart is cast to uint so that a negative low half adds its
                                // unsigned value instead of sign-extending. For example, HighPart
                                // 1 and LowPart -1 give 4294967296 + 4294967295 = 8589934591.
                                long lngAccountExpires = ((long)(objLargeInteger.HighPart) << 32) + (uint)objLargeInteger.LowPart;
                                value = DateTime.FromFileTime(lngAccountExpires).ToString("MM/dd/yyyy HH:mm:ss");
                            }
                            break;
                        case "badpasswordtime":
                            // Same FILETIME handling as lastLogon, but a zero or maximum value
                            // shows as "0" instead of "Never".
                            if (entry.Attributes["badpasswordtime"][0].ToString() != "0")
                            {
                                if (entry.Attributes["badpasswordtime"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["badpasswordtime"][0]))).ToString();
                                else
                                    value = "0";
                            }
                            else
                            {
                                value = "0";
                            }
                            break;
                        case "pwdlastset":
                            DateTime createDt3 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                            DateTime localDt3 = createDt3.ToLocalTime();
                            value = localDt3.ToString();
                            break;
                        case "lockouttime":
                            // lockoutTime comes back as a COM LargeInteger. A nonzero value is
                            // treated as a lockout, and zero as an unlock, which also renames the
                            // row to "Unlocked Time". In both cases the shown time is the object's
                            // whenChanged.
                            ActiveDs.LargeInteger lockouttime = (ActiveDs.LargeInteger)dentry.Properties["lockouttime"].Value;
                            long llockoutTime = ((long)(lockouttime.HighPart) << 32) + lockouttime.LowPart;
                            // Zero means the account is not locked, so this branch reports a
                            // lockout and the else branch reports an unlock.
                            if (llockoutTime != 0)
                            {
                                DateTime lockDt = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                                DateTime lockDt1 = lockDt.ToLocalTime();
                                value = lockDt1.ToString();
                            }
                            else
                            {
                                // The label is replaced here, which overrides the friendly name
                                // found in the XML for this attribute only.
                                displayName = "Unlocked Time";
                                DateTime createDt4 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                                DateTime localDt4 = createDt4.ToLocalTime();
                                value = localDt4.ToString();
                            }
                            break;
                        case "grouptype":
                            // groupType is a signed 32-bit value, and its top bit makes it
                            // negative. For example, -2147483646 (0x80000002) is shown as Security
                            // with Global scope, and 2 as Distribution with Global scope.
                            Int32 groupType = (int)(dentry.Properties["grouptype"].Value);
                            if (groupType < 0)
                            {
                                value += "Group Type : Security<br>";
                            }
                            else
                            {
                                value += "Group Type : Distribution<br>";
                            }
                            // The scope line comes from the low bits through GroupScope and
                            // follows the type line, so the value holds two HTML-separated lines.
                            value += GroupScope(groupType);
                            break;
                        case "schemaidguid":
                            value = new Guid((byte[])entry.Attributes["schemaidguid"][0]).ToString();
                            break;
                        case "omobjectclass":
                            byte[] data1 = (byte[])entry.Attributes["omobjectclass"][0];
                            string oid = string.Empty;
                            for (int j = 0; j < data1.Length; j++)
                            {
                                oid += data1[j].ToString();
                            }
                            value = oid;
                            break;
                        case "garbagecollperiod":
                            // The unboxing cast only succeeds for a boxed int. Any other type
                            // throws, and the catch drops this attribute.
                            int intVal = (int)(entry.Attributes["garbagecollperiod"][0]);
                            // The value is taken as seconds and reduced to whole days, with the
                            // remainder dropped. For example, 259200 gives "3" and 259199 gives
                            // "2".
                            TimeSpan ts = TimeSpan.FromSeconds(intVal);
                            value = ts.Days.ToString();
                            break;
                        case "member": //For group updation
                            // Every member value is listed, one per HTML line break, not just the
                            // first value as in the default case.
                            for (int i = 0; i < entry.Attributes["member"].Count; i++)
                            {
                                value = value + entry.Attributes["member"][i].ToString() + "<br />";
                            }
                            break;
                        case "protocolsettings":
                            object[] arrObject;
                            // The code handles three shapes for this property: missing (a default
                            // set of three strings is used), a single string (wrapped in a
                            // one-element array) and an array of values.
                            if (dentry.Properties["protocolSettings"].Value == null)
                            { arrObject = new Object[3] { "HTTP§1§1§§§§§§", "POP3§1§1§4§ISO-8859-1§0§§§", "IMAP4§1§1§4§ISO-8859-1§0§1§0§0" }; }
                            else if (dentry.Properties["protocolSettings"].Value.GetType().ToString() == "System.String")
                            {
                                arrObject = new Object[1] { dentry.Properties["protocolSettings"].Value.ToString() };
                            }
                            else
                            { arrObject = (object[])dentry.Properties["protocolSettings"].Value; }
                            string owa = "OutLook Web Access : Enabled<br>";
                            string pop3 = "POP3 : Enabled<br>";
                            string imap4 = "IMAP4 : Enabled<br>";
                            // Every protocol starts as Enabled and only changes when a value
                            // exactly matches one of the three strings. Values that don't match
                            // leave the default in place.
                            for (int j = 0; j < arrObject.Length; j++)
                            {
                                switch (arrObject[j].ToString())
                                {
                                    case "HTTP§0§1§§§§§§":
                                        owa = "OutLook Web Access : Disabled<br>";
                                        break;
                                    case "POP3§0§1§4§ISO-8859-1§0§§§":
                                        pop3 = "POP3 : Disabled<br>";
                                        break;
                                    case "IMAP4§0§1§4§ISO-8859-1§0§1§0§0":
                                        imap4 = "IMAP4 : Disabled<br>";
                                        break;
                                }
                            }
                            value = owa + pop3 + imap4;
                            break;
                        case "msexchomaadminwirelessenable":
                            // A missing or empty value counts as "0", which gives the same result
                            // as the fully-enabled case.
                            string propertyValue = string.IsNullOrEmpty(Convert.ToString(dentry.Properties["msExchOmaAdminWirelessEnable"].Value)) ? "0" : dentry.Properties["msExchOmaAdminWirelessEnable"].Value.ToString();
                            string outlookMobileValue = string.Empty;
                            string usrSynValue = string.Empty;
                            string notificationsValue = string.Empty;
                            // Each handled code sets three on/off lines. Only 0, 1, 2, 3, 5 and 7
                            // have their own case; any other value falls to the default.
                            switch (propertyValue)
                            {
                                case "0":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                                case "1":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "2":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                                case "3":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "5":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Disabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "7":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Disabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                // Unlisted codes, such as 4 or 6, show everything as enabled, the
                                // same as code 0.
                                default:
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                            }
                            value = outlookMobileValue + usrSynValue + notificationsValue;
                            break;
                        case "flags":
                            string str = entry.Attributes["flags"][0].ToString();
                            // Codes 0 to 3 map to labels. Any other code leaves the value empty,
                            // and the row still appears with nothing after the colon.
                            switch (str)
                            {
                                case "0":
                                    value = "Enabled";
                                    break;
                                case "1":
                                    value = "User configuration disabled";
                                    break;
                                case "2":
                                    value = "Computer configuration settings disabled";
                                    break;
                                case "3":
                                    value = "All Settings disabled";
                                    break;
                            }
                            break;
                        case "gpoptions":
                            // Only "0" and "1" are translated. Any other value leaves the result
                            // empty.
                            string gpValue = entry.Attributes[attributeName][0].ToString();
                            if (gpValue == "0")
                            {
                                value = "Disabled";
                            }
                            if (gpValue == "1")
                            {
                                value = "Enabled";
                            }
                            break;
                        // These attributes hold binary or structured data that isn't decoded here,
                        // so each shows the same fixed marker.
                        case "ntsecuritydescriptor":
                        case "logonhours":
                        case "userparameters":
                        case "usercertificate":
                        case "securityprotocol":
                            value = "< Value Changed >";
                            break;
                        default:
                            // An attribute with no values, as can happen when a value was cleared,
                            // shows "- Empty -". Otherwise only the first value is shown.
                            if (entry.Attributes[attributeName].Count == 0)
                            {
                                value = "- Empty -";
                            }
                            else
                            {
                                value = entry.Attributes[attributeName][0].ToString();
                            }
                            break;
                    }
                    // A byte-array value that reached the default case prints its type name when
                    // passed to ToString. That name is caught here and replaced by the same
                    // marker.
                    if (value.ToLower() == "system.byte[]")
                        value = "< Value Changed >";
                    // Rows whose friendly label is "GUID" or "Instance Type" are left out of the
                    // text. The match uses the label from the XML, not the attribute name.
                    if (displayName != "GUID" && displayName != "Instance Type")
                    {
                        // Ranged member attribute names are renamed, so "member;range=1-1" reads
                        // as "Member Added" and "member;range=0-0" as "Member Removed".
                        details.Append(displayName.Replace("member;range=1-1", "Member Added").Replace("member;range=0-0", "Member Removed") + ": " + value);
                        details.Append(", ");
                    }
                }
                catch (Exception)
                {
                }
                // Both values are cleared for the next attribute, because several cases append
                // with += and the try may have ended partway through.
                value = string.Empty;
                displayName = string.Empty;
            }
            return details;
        }

        /// <summary>
        /// HTML version of ChangedDetails. It uses the same friendly-name lookup and the same
        /// per-attribute rules, but writes one table row per attribute. Directory text is
        /// HTML-encoded in the objectClass, member and default cases and in the label. A failing
        /// attribute still gets a row that says "&lt; Value Changed &gt;". It also records in the
        /// static flag whether any label mentions members.
        /// </summary>
        public StringBuilder SpecialCaseAttr(SearchResultEntry entry, DirectoryEntry dentry)
        {
            // The flag is cleared first, so grp_member only ever reflects the attributes of this
            // call.
            memberChanged = false;
            string value = string.Empty;
            string displayName = string.Empty;
            // The table styling is inline, so the markup looks the same in mail clients that drop
            // style sheets.
            StringBuilder details = new StringBuilder("<TABLE BORDER='0' ALIGN='CENTER' CELLSPACING='0' CELLPADDING='0' STYLE='border: 1px solid #d9e6f7;' width='100%'>");

            DataSet rptAttributesDataSet = Get_Rpt_Attributes();

            foreach (string attributeName in entry.Attributes.AttributeNames)
            {
                DataRow[] aDrows = rptAttributesDataSet.Tables[0].Select("ATTRIBUTE_VALUE='" + attributeName.Replace("'", "''") + "'");
                if (aDrows.Length > 0)
                    displayName = aDrows[0]["ATTRIBUTE_TEXT"].ToString();
                else
                    displayName = attributeName;
                // The Contains check is case-sensitive and runs on the friendly label. A label
                // from the XML that reads "Member" without a lowercase "member" does not set the
                // flag, while the raw name "member;range=1-1" does.
                if (displayName.Contains("member"))
                    memberChanged = true;
                details.Append("<TR>");
                try
                {
                    switch (attributeName.ToLower())
                    {
                        case "objectsid":
                            SecurityIdentifier identifer = new SecurityIdentifier((byte[])entry.Attributes["objectsid"][0], 0);
                            value = identifer.ToString();
                            break;
                        case "objectclass":
                            // Directory text goes into HTML, so it is encoded here. Values built
                            // from fixed strings containing <br> are left unencoded so that their
                            // line breaks still work.
                            value = System.Net.WebUtility.HtmlEncode(entry.Attributes["objectclass"][entry.Attributes["objectclass"].Count - 1].ToString());
                            break;
                        case "whencreated":
                            DateTime createDt = Convert.ToDateTime(dentry.Properties["whencreated"].Value.ToString());
                            DateTime localDt = createDt.ToLocalTime();
                            value = localDt.ToString();
                            break;
                        case "whenchanged":
                            DateTime createDt2 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                            DateTime localDt2 = createDt2.ToLocalTime();
                            value = localDt2.ToString();
                            break;
                        case "schedule":
                            byte[] scheduler;
                            scheduler = (byte[])entry.Attributes["schedule"][0];
                            for (int i = 0; i < scheduler.Length; i++)
                            {
                                value = value + scheduler[i].ToString();
                            }
                            break;
                        case "dnsrecord":
                            byte[] dnsRecord;
                            dnsRecord = (byte[])entry.Attributes["dnsrecord"][0];
                            for (int i = 0; i < dnsRecord.Length; i++)
                            {
                                value = value + dnsRecord[i].ToString();
                            }
                            break;
                        case "objectguid":
                            Guid objectGUID = new Guid((byte[])entry.Attributes["objectguid"][0]);
                            value = objectGUID.ToString();
                            break;
                        case "parentguid":
                            Guid parentGUID = new Guid((byte[])entry.Attributes["parentguid"][0]);
                            value = parentGUID.ToString();
                            break;
                        case "useraccountcontrol":
                            value = IsAccountActive(Convert.ToInt32(entry.Attributes["useraccountcontrol"][0])).ToString();
                            break;
                        case "lastlogon":
                            if (entry.Attributes["lastlogon"][0].ToString() != "0")
                            {
                                if (entry.Attributes["lastlogon"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["lastlogon"][0]))).ToString();
                                else
                                    value = "Never";
                            }
                            else
                            {
                                value = "Never";
                            }
                            break;
                        case "lastlogoff":
                            if (entry.Attributes["lastlogoff"][0].ToString() != "0")
                            {
                                if (entry.Attributes["lastlogoff"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["lastlogoff"][0]))).ToString();
                                else
                                    value = "Never";
                            }
                            else
                            {
                                value = "Never";
                            }
                            break;
                        case "accountexpires":
                            ActiveDs.LargeInteger objLargeInteger = (ActiveDs.LargeInteger)dentry.Properties["accountexpires"].Value;
                            if ((objLargeInteger == null) || (objLargeInteger.HighPart == 0) || (objLargeInteger.LowPart == 0))
                            {
                                value = "Never";
                            }
                            else if ((objLargeInteger.HighPart == int.MaxValue) && (objLargeInteger.LowPart == -1))
                            {
                                value = "Never";
                            }
                            else
                            {
                                long lngAccountExpires = ((long)(objLargeInteger.HighPart) << 32) + (uint)objLargeInteger.LowPart;
                                value = DateTime.FromFileTime(lngAccountExpires).ToString("MM/dd/yyyy HH:mm:ss");
                            }
                            break;
                        case "badpasswordtime":
                            if (entry.Attributes["badpasswordtime"][0].ToString() != "0")
                            {
                                if (entry.Attributes["badpasswordtime"][0].ToString() != long.MaxValue.ToString())
                                    value = (DateTime.FromFileTime(Convert.ToInt64(entry.Attributes["badpasswordtime"][0]))).ToString();
                                else
                                    value = "0";
                            }
                            else
                            {
                                value = "0";
                            }
                            break;
                        case "pwdlastset":
                            DateTime createDt3 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                            DateTime localDt3 = createDt3.ToLocalTime();
                            value = localDt3.ToString();
                            break;
                        case "lockouttime":
                            ActiveDs.LargeInteger lockouttime = (ActiveDs.LargeInteger)dentry.Properties["lockouttime"].Value;
                            long llockoutTime = ((long)(lockouttime.HighPart) << 32) + lockouttime.LowPart;
                            if (llockoutTime != 0)
                            {
                                DateTime lockDt = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                                DateTime lockDt1 = lockDt.ToLocalTime();
                                value = lockDt1.ToString();
                            }
                            else
                            {
                                displayName = "Unlocked Time";
                                DateTime createDt4 = Convert.ToDateTime(dentry.Properties["whenchanged"].Value.ToString());
                                DateTime localDt4 = createDt4.ToLocalTime();
                                value = localDt4.ToString();
                            }
                            break;
                        case "grouptype":
                            Int32 groupType = (int)(dentry.Properties["grouptype"].Value);
                            if (groupType < 0)
                            {
                                value += "Group Type : Security<br>";
                            }
                            else
                            {
                                value += "Group Type : Distribution<br>";
                            }
                            value += GroupScope(groupType);
                            break;
                        case "schemaidguid":
                            value = new Guid((byte[])entry.Attributes["schemaidguid"][0]).ToString();
                            break;
                        case "omobjectclass":
                            byte[] data1 = (byte[])entry.Attributes["omobjectclass"][0];
                            string oid = string.Empty;
                            for (int j = 0; j < data1.Length; j++)
                            {
                                oid += data1[j].ToString();
                            }
                            value = oid;
                            break;
                        case "garbagecollperiod":
                            int intVal = (int)(entry.Attributes["garbagecollperiod"][0]);
                            TimeSpan ts = TimeSpan.FromSeconds(intVal);
                            value = ts.Days.ToString();
                            break;
                        case "member": //For group updation
                            for (int i = 0; i < entry.Attributes["member"].Count; i++)
                            {
                                // Each member DN is encoded on its own before the <br /> separator
                                // is added, so the separators stay as markup.
                                value = value + System.Net.WebUtility.HtmlEncode(entry.Attributes["member"][i].ToString()) + "<br />";
                            }
                            break;
                        case "protocolsettings":
                            object[] arrObject;
                            if (dentry.Properties["protocolSettings"].Value == null)
                            { arrObject = new Object[3] { "HTTP§1§1§§§§§§", "POP3§1§1§4§ISO-8859-1§0§§§", "IMAP4§1§1§4§ISO-8859-1§0§1§0§0" }; }
                            else if (dentry.Properties["protocolSettings"].Value.GetType().ToString() == "System.String")
                            {
                                arrObject = new Object[1] { dentry.Properties["protocolSettings"].Value.ToString() };
                            }
                            else
                            { arrObject = (object[])dentry.Properties["protocolSettings"].Value; }
                            string owa = "OutLook Web Access : Enabled<br>";
                            string pop3 = "POP3 : Enabled<br>";
                            string imap4 = "IMAP4 : Enabled<br>";
                            for (int j = 0; j < arrObject.Length; j++)
                            {
                                switch (arrObject[j].ToString())
                                {
                                    case "HTTP§0§1§§§§§§":
                                        owa = "OutLook Web Access : Disabled<br>";
                                        break;
                                    case "POP3§0§1§4§ISO-8859-1§0§§§":
                                        pop3 = "POP3 : Disabled<br>";
                                        break;
                                    case "IMAP4§0§1§4§ISO-8859-1§0§1§0§0":
                                        imap4 = "IMAP4 : Disabled<br>";
                                        break;
                                }
                            }
                            value = owa + pop3 + imap4;
                            break;
                        case "msexchomaadminwirelessenable":
                            string propertyValue = string.IsNullOrEmpty(Convert.ToString(dentry.Properties["msExchOmaAdminWirelessEnable"].Value)) ? "0" : dentry.Properties["msExchOmaAdminWirelessEnable"].Value.ToString();
                            string outlookMobileValue = string.Empty;
                            string usrSynValue = string.Empty;
                            string notificationsValue = string.Empty;
                            switch (propertyValue)
                            {
                                case "0":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                                case "1":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "2":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                                case "3":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "5":
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Disabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                case "7":
                                    outlookMobileValue = "Out Look Mobile Access : Disabled<br>";
                                    usrSynValue = "User Intiated sychronization : Disabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Disabled<br>";
                                    break;
                                default:
                                    outlookMobileValue = "Out Look Mobile Access : Enabled<br>";
                                    usrSynValue = "User Intiated sychronization : Enabled<br>";
                                    notificationsValue = "Up-to-date Notifications : Enabled<br>";
                                    break;
                            }
                            value = outlookMobileValue + usrSynValue + notificationsValue;
                            break;
                        case "flags":
                            string str = entry.Attributes["flags"][0].ToString();
                            switch (str)
                            {
                                case "0":
                                    value = "Enabled";
                                    break;
                                case "1":
                                    value = "User configuration disabled";
                                    break;
                                case "2":
                                    value = "Computer configuration settings disabled";
                                    break;
                                case "3":
                                    value = "All Settings disabled";
                                    break;
                            }
                            break;
                        case "gpoptions":
                            string gpValue = entry.Attributes[attributeName][0].ToString();
                            if (gpValue == "0")
                            {
                                value = "Disabled";
                            }
                            if (gpValue == "1")
                            {
                                value = "Enabled";
                            }
                            break;
                        case "ntsecuritydescriptor":
                        case "logonhours":
                        case "userparameters":
                        case "usercertificate":
                        case "securityprotocol":
                            value = "< Value Changed >";
                            break;
                        default:
                            if (entry.Attributes[attributeName].Count == 0)
                            {
                                value = "- Empty -";
                            }
                            else
                            {
                                // The raw value is encoded before it is placed in the table cell.
                                value = System.Net.WebUtility.HtmlEncode(entry.Attributes[attributeName][0].ToString());
                            }
                            break;
                    }
                    if (value.ToLower() == "system.byte[]")
                        value = "< Value Changed >";
                    // The label is encoded after the member-range renaming. The value is already
                    // encoded or built from fixed strings, so it is appended as is.
                    details.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'><b>" + System.Net.WebUtility.HtmlEncode(displayName.Replace("member;range=1-1", "Member Added").Replace("member;range=0-0", "Member Removed")) + "</b>: " + value);
                    details.Append("</TD>");
                }
                catch (Exception)
                {
                    // Unlike ChangedDetails, a failed attribute is still reported, with a fixed
                    // marker under its label.
                    details.Append("<TD  ALIGN='LEFT' VALIGN='TOP' BGCOLOR='#F4FAFF' STYLE='font-family:Verdana, Arial, Helvetica, sans-serif;font-size: 11px;font-weight: normal;color: #314973;'><b>" + System.Net.WebUtility.HtmlEncode(displayName) + "</b> : < Value Changed >");
                    details.Append("</TD>");
                }
                // The row closes outside the try, so every attribute gets exactly one complete row
                // whether or not it failed.
                details.Append("</TR>");
                value = string.Empty;
                displayName = string.Empty;
            }
            // The table is closed once at the end. With no attributes, the result is an empty
            // table.
            details.Append("</TABLE>");
            return details;
        }

        /// <summary>
        /// Tests only the disable bit, 0x0002. For example, 514 (0x202) gives "Disabled" and 512
        /// (0x200) gives "Enabled".
        /// </summary>
        private string IsAccountActive(int userAccountControl)
        {
            int UF_ACCOUNTDISABLE = Convert.ToInt32(ADAccountOptions.UF_ACCOUNTDISABLE);
            int UF_BITWISE = userAccountControl & UF_ACCOUNTDISABLE;
            if (UF_BITWISE > 0)
                return "Disabled";
            else
                return "Enabled";
        }

        /// <summary>
        /// Maps the scope bits of groupType to a label. The checks run in the order local, global,
        /// universal, and each match overwrites the last, so if more than one bit is set, universal
        /// wins, then global. With none of the bits set, the result is an empty string.
        /// </summary>
        private string GroupScope(int groupType)
        {
            string result = string.Empty;
            int ConstADS_GROUP_TYPE_LOCAL_GROUP = Convert.ToInt32(ADGroupScopeOptions.ConstADS_GROUP_TYPE_LOCAL_GROUP);
            int ConstADS_GROUP_TYPE_GLOBAL_GROUP = Convert.ToInt32(ADGroupScopeOptions.ConstADS_GROUP_TYPE_GLOBAL_GROUP);
            int ConstADS_GROUP_TYPE_UNIVERSAL_GROUP = Convert.ToInt32(ADGroupScopeOptions.ConstADS_GROUP_TYPE_UNIVERSAL_GROUP);
            int UF_LOCAL_GROUP = groupType & ConstADS_GROUP_TYPE_LOCAL_GROUP;
            int UF_GLOBAL_GROUP = groupType & ConstADS_GROUP_TYPE_GLOBAL_GROUP;
            int UF_UNIVERSAL_GROUP = groupType & ConstADS_GROUP_TYPE_UNIVERSAL_GROUP;
            // Masking keeps one bit each time. For example, 0x80000004 & 4 = 4, which gives Domain
            // local.
            if (UF_LOCAL_GROUP > 0)
                result = "Group Scope : Domain local";
            if (UF_GLOBAL_GROUP > 0)
                result = "Group Scope : Global";
            if (UF_UNIVERSAL_GROUP > 0)
                result = "Group Scope : Universal";
            return result;
        }

        /// <summary>
        /// Finds the groups matching the escaped sAMAccountName, gathers their member DNs, and
        /// returns the short names as "Ann,Bob.". If no members are found, it returns "---".
        /// </summary>
        private string GetMembers(string groupname, DirectoryEntry entry)
        {

            ArrayList members = new ArrayList();

            DirectorySearcher mySearcher = new DirectorySearcher(entry);
            // Same escaped filter as GetMembersArray, for the same reason.
            mySearcher.Filter = "(&(objectClass=group)(SAMACCOUNTNAME=" + EscapeLdapFilterValue(groupname) + "))";
            SearchResultCollection result = mySearcher.FindAll();

            foreach (SearchResult sr in mySearcher.FindAll())
            {
                for (int i = 0; i < sr.Properties["member"].Count; i++)
                {
                    members.Add(sr.Properties["member"][i].ToString());
                }
            }
            // Member DNs are cut down to their first RDN value by GroupMembers before the empty
            // check.
            string GroupMemberNames = GroupMembers(members);
            if (string.IsNullOrEmpty(GroupMemberNames))
            {
                GroupMemberNames = "---";
            }
            result.Dispose();
            return GroupMemberNames;
        }

        /// <summary>
        /// Turns DNs into a comma-joined list that ends with a period. For example,
        /// "CN=Ann,OU=X,DC=a" and "CN=Bob,DC=a" give "Ann,Bob.". An empty list gives an empty
        /// string.
        /// </summary>
        private string GroupMembers(ArrayList userNames)
        {
            string names = string.Empty;


            for (int count = 0; count < userNames.Count; count++)
            {
                string tempUser = string.Empty;
                tempUser = userNames[count].ToString();
                // Drops the first three characters, which is the "CN=" prefix in these DNs. The
                // following step cuts at the first comma; a DN with no comma makes IndexOf return
                // -1, and Substring throws.
                tempUser = tempUser.Substring(3, tempUser.Length - 3);
                tempUser = tempUser.Substring(0, tempUser.IndexOf(","));
                names = names + tempUser + ",";
            }
            if (userNames.Count > 0)
            {
                // Swaps the last separator comma for a period. This relies on each appended name
                // ending with ",", so the last comma is always the separator.
                names = names.Substring(0, names.LastIndexOf(",")) + ".";
            }
            return names;
        }

        /// <summary>
        /// Escapes the characters that have special meaning in an LDAP search filter value as
        /// backslash plus two hex digits, following the LDAP filter string rules. For example,
        /// "a*(b)" becomes "a\2a\28b\29".
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null or empty input is returned unchanged. A null name then puts nothing after
            // "SAMACCOUNTNAME=" in the filter.
            if (string.IsNullOrEmpty(value))
                return value;
            StringBuilder escaped = new StringBuilder();
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Only 1 gives "Enabled". Any other value, including 0 and negative numbers, gives
        /// "Disabled". The same rule holds for ClientDrives, ClientPrinters and MainPrinter.
        /// </summary>
        public string AllowLogin(int allowLogin)
        {
            if (allowLogin == 1)
            {
                return "Enabled";
            }
            else
            {
                return "Disabled";
            }
        }

        /// <summary>
        /// 1 gives "End Session". Every other value gives "Disconnect Session".
        /// </summary>
        public string BrokenConnection(int brokenConnection)
        {
            if (brokenConnection == 1)
            {
                return "End Session";
            }
            else
            {
                return "Disconnect Session";
            }
        }

        public string ClientDrives(int clientDrives)
        {
            if (clientDrives == 1)
            {
                return "Enabled";
            }
            else
            {
                return "Disabled";
            }
        }

        public string ClientPrinters(int clientPrinters)
        {
            if (clientPrinters == 1)
            {
                return "Enabled";
            }
            else
            {
                return "Disabled";
            }
        }

        public string MainPrinter(int mainPrinter)
        {
            if (mainPrinter == 1)
            {
                return "Enabled";
            }
            else
            {
                return "Disabled";
            }
        }

        /// <summary>
        /// Maps codes 0 to 4 to remote-control labels. Codes 1 to 4 pair enabled control with
        /// either interact or view-only, each with or without user permission.
        /// </summary>
        public string RemoteControl(int remoteControl)
        {
            if (remoteControl == 0)
            {
                return "Disabled";
            }
            else if (remoteControl == 1)
            {
                return "Enabled with userpermissions to Interact with user session";
            }
            else if (remoteControl == 2)
            {
                return "Enabled without userpermissions to Interact with user session";
            }
            else if (remoteControl == 3)
            {
                return "Enabled with userpermissions to view user session only";
            }
            else if (remoteControl == 4)
            {
                return "Enabled without userpermissions to view user session only";
            }
            // Any code outside 0 to 4 gives an empty string, not an error.
            return "";
        }

        /// <summary>
        /// 1 limits reconnection to the original client. Every other value allows any client.
        /// </summary>
        public string ReconnectionAction(int reconnectionAction)
        {
            if (reconnectionAction == 1)
            {
                return "From Original Client Only";
            }
            else
            {
                return "From any Client";
            }
        }

        /// <summary>
        /// Loads the attribute-label mapping. Callers read Tables[0] and expect ATTRIBUTE_VALUE and
        /// ATTRIBUTE_TEXT columns in it.
        /// </summary>
        private DataSet Get_Rpt_Attributes()
        {
            try
            {
                DataSet aDataSet = new DataSet();
                // The file is found through the application base directory rather than the working
                // directory, so the lookup works even when the current directory is elsewhere, as
                // with a service whose working directory differs from its install folder.
                aDataSet.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Rpt_Attributes.xml"));
                return aDataSet;
            }
            catch (Exception)
            {
                // A bare throw rethrows with the original stack trace, so read and parse errors
                // reach the caller unchanged.
                throw;
            }
        }
        
        public string ModifiedPath(string strPath)
        {
            string originalPath = string.Empty;
            string orgDomain = string.Empty;
            string strDomain = string.Empty;
            string[] strdoc = new string[2];
            strPath.Replace("LDAP://", "");
            try
            {
                // The domain part is built from only the first two DC components, each with its
                // "DC=" prefix cut off, so "DC=a,DC=b,DC=c" gives "a.b". A path with one DC
                // component throws when the second is read, and the result is empty.
                strDomain = strPath.Substring(strPath.IndexOf("DC="));
                strdoc = strDomain.Split(',');
                // Remove(0, 3) drops the three-character "DC=" prefix from each part.
                strdoc[0] = strdoc[0].Remove(0, 3);
                strdoc[1] = strdoc[1].Remove(0, 3);
                strDomain = strdoc[0] + "." + strdoc[1];
                strPath = strPath.Substring(strPath.LastIndexOf("/") + 1, strPath.Length - strPath.LastIndexOf("/") - 1);
                strPath = strPath.Substring(0, strPath.IndexOf(",DC="));
                string[] strArr = strPath.Replace("OU=", "").Split(',');
                if (strArr.Length >= 1)
                {
                    // Reverses the comma-separated parts so the result reads from the top OU down,
                    // then puts the domain in front.
                    for (int t = strArr.Length - 1; t >= 0; t--)
                    {
                        originalPath = originalPath + strArr[t] + "/";
                    }
                    originalPath = strDomain + "/" + originalPath.TrimEnd('/');
                }
            }
            catch (Exception)
            {

            }
            // Returns an empty string for any input that failed to parse, so callers can't tell a
            // failed parse from an empty path.
            return originalPath;
        }
    }
}
