/*
 * Writes request rows into the real database, loads them back through the CommonQueries data-set
 * queries and checks how ConvertDSToObject maps the columns onto User, Group, Computer, OU and GPO
 * objects. Each test gets a fresh GUID. Insert stores rows under that GUID and remembers the table
 * and key column of each row, and Dispose deletes those rows after the test. The mobile-services
 * theory builds its rows in memory on an empty schema, so it writes nothing and leaves nothing to
 * clean up.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DalsaTra.ActiveDirectory.Objects;
using DalsaTra.Persistance;
using MireVo.ADM.Common.ConvertData;
using MireVo.ADM.Common.ConvertData.DBQuery;
using SoldeVik.QueryHelper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Stored requests (rows of the request tables, loaded through CommonQueries) turned into
    /// directory objects by ConvertDSToObject.
    /// </summary>
    public class ConvertDataTests : IDisposable
    {
        /// <summary>
        /// Key of every row this test writes; xUnit builds a new instance per test, so tests never
        /// share keys.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString();
        private readonly List<string> tables = new List<string>();

        public ConvertDataTests()
        {
            // The schema must exist before any Insert or query.
            Database.EnsureCreated();
        }

        /// <summary>
        /// Inserts one row given as column, value pairs; the first column is the request's key.
        /// </summary>
        private void Insert(string table, params object[] columnsAndValues)
        {
            // Arguments alternate name, value; an odd count would throw on the missing value.
            List<DBParameter> parameters = new List<DBParameter>();
            for (int i = 0; i < columnsAndValues.Length; i += 2)
            {
                parameters.Add(new DBParameter((string)columnsAndValues[i], columnsAndValues[i + 1]));
            }
            // Column names go into the SQL text as given, and values go in as parameters named
            // after their columns.
            DBAccess.ExecuteNonQuery("INSERT INTO " + table + " (" + string.Join(",", parameters.Select(p => p.Name)) + ") VALUES ("
                + string.Join(",", parameters.Select(p => "@" + p.Name)) + ")", parameters.ToArray());
            // Only the first pair's column is used as the cleanup key, so the key must be passed
            // first.
            tables.Add(table + " WHERE " + parameters[0].Name + "=@ID");
        }

        public void Dispose()
        {
            // Distinct collapses repeated entries, such as the two AD_USER_LIST rows, into one
            // DELETE.
            foreach (string table in tables.Distinct())
            {
                // The DELETE removes every row of that table whose key equals this test's id.
                DBAccess.ExecuteNonQuery("DELETE FROM " + table, new DBParameter("ID", id));
            }
        }

        [Fact]
        public void StoredUserRequestBecomesAUserWithItsTabs()
        {
            // The last byte is over 127, so the check also shows that the image comes back byte
            // for byte.
            byte[] picture = { 1, 2, 3, 250 };
            // AD_USER holds the request header: the key, name, domain, container, schedule flag,
            // requester and effective date.
            Insert("AD_USER", "USER_ID", id, "USER_NAME", "jdoe.req", "DOMAIN_ID", 3, "CONTAINER", "c-guid", "IS_SHEDULED", true,
                "REQUESTEDBY", "admin-guid", "EFFECTEDDATE", new DateTime(2031, 1, 2, 3, 4, 5));
            Insert("AD_USER_GENERAL", "USER_ID", id, "SAMACCOUNTNAME", "jdoe", "LOGONNAME", "jdoe@test.local", "FIRSTNAME", "John",
                "LASTNAME", "Doe", "TELEPHONENO", "555-0100", "EMAIL", "jdoe@test.local");
            // The account expiry is stored as the text 2030-06-15 and is asserted below as 16 June
            // 2030, one day later.
            Insert("AD_USER_ACCOUNT", "USER_ID", id, "HOMEDRIVE", "H:", "DAIL_IN_PERMISSION", 1, "CALLBACKOPTTION", 4,
                "ACCOUNTEXPIRATIONDATE", "2030-06-15", "PASSWORDNEVEREXP", true, "ACCOUNTDISABLE", false, "MUSTCHANGEPWD", true);
            Insert("AD_USER_CONTACT", "USER_ID", id, "HOMEPHONE", "555-0199", "CITY", "Springfield", "OPT_COUNTRYCODE", 840, "TITLE", "Clerk");
            // The SHOW_IN_ADDRESSBOOK value has an empty piece between the double semicolons and
            // after the trailing one; the assertion below expects just the two names.
            Insert("AD_USER_EXCH_MBOX", "USER_ID", id, "MSEXCHHOMESERVERNAME", "EX1", "MAILALIAS", "jdoe", "WARNINGSTORAGELIMIT", 9000,
                "DEFSTORELIMIT", false, "EXCHOUTLOOKMOBILE", true, "EXCHUSERINITSYNC", true, "EXCHUPTODATE", false,
                "EXCHOUTLOOKWEB", true, "EXCHPOP3", false, "EXCHIMAP4", true, "SHOW_IN_ADDRESSBOOK", "CN=All Users;;CN=GAL;");
            Insert("AD_USER_TERMINAL", "USER_ID", id, "ALLOWLOGONTERMINALSERVER", 1, "PROGARMFILENAME", "app.exe", "STARTIN", @"C:\Work",
                "IDLESESSIONLIMIT", 30);
            Insert("AD_USER_OTHER_SETTINGS", "USER_ID", id, "ENABLELOC", true, "SERVERPOOL", "pool1", "ARCHIVINGSETTING", 2);
            Insert("AD_USER_CUSTATTR", "USER_ID", id, "ATTR_NAME", "extensionAttribute1", "ATTR_VALUE", "x1");
            // USER_TYPE_OPT picks the target list: 1 ends up in Groups and 3 in
            // AcceptMsgsExceptFrom, while AcceptMsgsOnlyFrom stays empty.
            Insert("AD_USER_LIST", "USER_ID", id, "USER_TYPE_OPT", 1, "USER_PATH", "CN=Staff,DC=test,DC=local");
            Insert("AD_USER_LIST", "USER_ID", id, "USER_TYPE_OPT", 3, "USER_PATH", "CN=Spam,DC=test,DC=local");
            // USER_PROFILE is keyed by USER_GUID rather than USER_ID, which is why the key column
            // is passed per row.
            Insert("USER_PROFILE", "USER_GUID", id, "PROFILE_PICTURE", picture);

            // One query fills all user tables, named by CreateUserTable, filtered by the request's
            // USER_ID.
            DataSet ds = DBAccess.GetDataSet(CommonQueries.dsUserRequestQuery, CommonQueries.CreateUserTable, new DBParameter("USER_ID", id));
            User user = new ConvertDSToObject().ConvertUserDataToUserObject(ds);

            Assert.Equal(new Guid(id), user.Guid);
            Assert.Equal("jdoe", user.UserName);
            Assert.Equal(3, user.DomainId);
            Assert.True(user.isScheduled);
            Assert.Equal(new DateTime(2031, 1, 2, 3, 4, 5), user.ScheduledDate);
            Assert.Equal("jdoe@test.local", user.UserLogonName);
            // The general tab's number is the main telephone number; the contact tab's the home phone.
            Assert.Equal("555-0100", user.Telephones.TelephoneNumber);
            Assert.Equal("555-0199", user.Telephones.HomePhoneNumber);
            Assert.Equal("H:", user.Profile.HomeDrive);
            // Dial-in "1" is allowed, and the account fields after it are still read.
            Assert.True(user.DailIn.DailinPermission);
            Assert.Equal(4, user.DailIn.RemoteAccessPermForCallBack);
            // The stored 2030-06-15 is expected as 2030-06-16.
            Assert.Equal(new DateTime(2030, 6, 16), user.Account.AccountExpireDate);
            Assert.True(user.Account.PasswordNeverExpires);
            Assert.True(user.Account.MustChangePasswordNextLogon);
            Assert.Equal("Springfield", user.Address.City);
            Assert.Equal(840, user.Address.CountryCode);
            Assert.Equal("Clerk", user.Organization.Title);
            Assert.Equal("EX1", user.ExchGeneral.MailboxServer);
            Assert.Equal(9000, user.MailboxSettings.WarningStorageLimit);
            // DEFSTORELIMIT false maps to UseDefaultStorageLimits false.
            Assert.False(user.MailboxSettings.UseDefaultStorageLimits);
            // With EXCHOUTLOOKMOBILE and EXCHUSERINITSYNC true and EXCHUPTODATE false, the
            // expected code is 1.
            Assert.Equal(1, user.MailboxFeatures.MobileServices);
            // One entry per protocol, built from the web, POP3 and IMAP4 flags of the row plus
            // fixed fields; the two stored as false carry 0 in their second field.
            Assert.Equal(new object[] { "HTTP§1§1§§§§§§", "POP3§0§1§4§ISO-8859-1§0§§§", "IMAP4§1§1§4§ISO-8859-1§0§1§0§0" }, user.MailboxFeatures.ProtocolSettings);
            // Splitting "CN=All Users;;CN=GAL;" on semicolons gives two names once the empty
            // pieces are dropped.
            Assert.Equal(new object[] { "CN=All Users", "CN=GAL" }, user.ExchGeneral.ShowInAddressBook);
            // The work directory comes from its own column, not from the allow-logon flag.
            Assert.Equal(1, user.Terminal.AllowLogonToTerminalServer);
            Assert.Equal(@"C:\Work", user.Terminal.TerminalServicesWorkDirectory);
            Assert.Equal(30, user.Terminal.IdleSessionTimeLimit);
            Assert.True(user.LiveCommServer.EnalbeLOCForThisUser);
            Assert.Equal(2, user.LiveCommServer.LOCArchieveSettings);
            Assert.Equal("x1", user.CustomAttributes["extensionAttribute1"]);
            Assert.Equal(new object[] { "CN=Staff,DC=test,DC=local" }, user.Groups);
            Assert.Empty(user.ExchMailFlowSettings.AcceptMsgsOnlyFrom);
            Assert.Equal(new object[] { "CN=Spam,DC=test,DC=local" }, user.ExchMailFlowSettings.AcceptMsgsExceptFrom);
            Assert.Equal(picture, user.ProfileImage);
        }

        /// <summary>
        /// Three flags give eight combinations; these four rows each expect a different code, e.g.
        /// mobile on, sync off and up-to-date on gives 4.
        /// </summary>
        [Theory]
        [InlineData(true, false, true, 4)]
        [InlineData(false, false, true, 6)]
        [InlineData(false, true, false, 3)]
        [InlineData(false, false, false, 7)]
        public void EachMobileServicesCombinationHasItsOwnCode(bool outlookMobile, bool userInitSync, bool upToDate, int code)
        {
            // No parameter is passed, and the rows are added to the returned tables in memory, so
            // nothing reaches the database.
            DataSet ds = DBAccess.GetDataSet(CommonQueries.dsCreateUserObjects, CommonQueries.CreateUserTable);
            // Values fill AD_USER's first three columns by position: key, user name and domain.
            ds.Tables["AD_USER"].Rows.Add(id, "mobile", 1);
            DataRow mailbox = ds.Tables["AD_USER_EXCH_MBOX"].NewRow();
            mailbox["USER_ID"] = id;
            mailbox["MSEXCHHOMESERVERNAME"] = "EX1";
            mailbox["EXCHOUTLOOKMOBILE"] = outlookMobile;
            mailbox["EXCHUSERINITSYNC"] = userInitSync;
            mailbox["EXCHUPTODATE"] = upToDate;
            ds.Tables["AD_USER_EXCH_MBOX"].Rows.Add(mailbox);

            User user = new ConvertDSToObject().ConvertUserDataToUserObject(ds);

            Assert.Equal(code, user.MailboxFeatures.MobileServices);
        }

        [Fact]
        public void StoredGroupRequestBecomesAGroup()
        {
            Insert("AD_GROUP", "GROUP_ID", id, "GROUP_NAME", "Sales Team", "CONTAINER", "c-guid");
            Insert("AD_GROUP_GENERAL", "GROUP_ID", id, "DESCRIPTION", "sales", "NOTE", "n", "ISDISTRIBUTION", false,
                "ISDOMAINLOCAL", false, "ISGLOBAL", true, "ISSECURITY", true, "ISUNIVERSAL", false);
            Insert("AD_GROUP_EXCHANGE", "GROUP_ID", id, "MAILALIAS", "sales", "SIMPLEDISPLAYNAME", "Sales_Team", "EXTERNALEMAIL", "sales@x.org",
                "HIDEFROMEXCH", true, "RECMSGSIZE", 2048);
            Insert("AD_GROUP_LIST", "GROUP_ID", id, "GROUP_TYPE_OPT", 1, "GROUP_PATH", "CN=jdoe,DC=test,DC=local");
            Insert("AD_GROUP_LIST", "GROUP_ID", id, "GROUP_TYPE_OPT", 2, "GROUP_PATH", "CN=All,DC=test,DC=local");
            Insert("AD_GROUP_LIST", "GROUP_ID", id, "GROUP_TYPE_OPT", 4, "GROUP_PATH", "CN=Spam,DC=test,DC=local");

            DataSet ds = DBAccess.GetDataSet(CommonQueries.dsGroupRequestQuery, CommonQueries.groupTables, new DBParameter("GROUP_ID", id));
            // The domain id comes from the second argument, since AD_GROUP has no domain column.
            Group group = new ConvertDSToObject().ConvertGroupData(ds, 5);

            Assert.Equal(new Guid(id), group.Guid);
            Assert.Equal("Sales Team", group.Name);
            Assert.Equal(5, group.DomainId);
            Assert.Equal("sales", group.Description);
            // The expected group type for the stored flags, global and security only.
            Assert.Equal("-2147483646", group.GroupType);
            Assert.Equal("Sales_Team", group.DisplayName);
            // The printable display name drops the underscore: "Sales_Team" becomes "SalesTeam".
            Assert.Equal("SalesTeam", group.ExchangeSettings.DisplayNamePrintable);
            // The external address gets an "SMTP:" prefix and is the only proxy address.
            Assert.Equal(new object[] { "SMTP:sales@x.org" }, group.ExchangeSettings.ProxyAddress);
            Assert.True(group.ExchangeSettings.HideFromExchAddrList);
            // The integer size 2048 comes back as a string.
            Assert.Equal("2048", group.ExchangeSettings.ReceivingMessageSize);
            // GROUP_TYPE_OPT 1 goes to Members, 2 to MemberOf and 4 to AcceptMsgsExceptFrom.
            Assert.Equal(new object[] { "CN=jdoe,DC=test,DC=local" }, group.Members);
            Assert.Equal(new object[] { "CN=All,DC=test,DC=local" }, group.MemberOf);
            Assert.Empty(group.ExchangeSettings.AcceptMsgsOnlyFrom);
            Assert.Equal(new object[] { "CN=Spam,DC=test,DC=local" }, group.ExchangeSettings.AcceptMsgsExceptFrom);
        }

        [Fact]
        public void DeletionRecordBecomesAComputerOuOrGpo()
        {
            // One deletion record feeds all three converters below.
            Insert("AD_OBJECT_DELETE", "OBJECT_GUID", id, "DOMAIN_ID", 7, "OBJECT_NAME", "WS01");

            // QueryHelper builds the named query with this filter; the result table is named
            // AD_OBJECT_DELETE.
            DataSet ds = DBAccess.GetDataSet(QueryHelper.GetQuery("GET_AD_OBJECT_DELETE", "OBJECT_GUID=@OBJECT_GUID"), "AD_OBJECT_DELETE", new DBParameter("OBJECT_GUID", id));
            ConvertDSToObject convert = new ConvertDSToObject();
            Computer computer = convert.ConvertComputerDSToObject(ds);
            OU ou = convert.ConvertOUDSToObject(ds);
            GPO gpo = convert.ConvertGpoDSToObject(ds);

            Assert.Equal(new Guid(id), computer.Guid);
            Assert.Equal(7, computer.DomainId);
            Assert.Equal("WS01", computer.Name);
            Assert.Equal(new Guid(id), ou.Guid);
            Assert.Equal("WS01", ou.Name);
            Assert.Equal(new Guid(id), gpo.Guid);
            Assert.Equal(7, gpo.DomainId);
            // For a GPO the stored object name becomes DisplayName rather than Name.
            Assert.Equal("WS01", gpo.DisplayName);
        }
    }
}
