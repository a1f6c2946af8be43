/*
 * Drives UserAuthenticationManager.IsAuthenticated against the test domain. A delegated account
 * with the right password must yield a populated IUser. Every refusal must raise an exception
 * whose message is a message key.
 */
using System;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.Entities;
using DalsaTra.Persistance;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Web login: UserAuthenticationManager.IsAuthenticated finds the account with the stored DC
    /// account, binds with the password, and checks its delegation in SECURITY_USERS and its state.
    /// </summary>
    public class LoginTests
    {
        private readonly Guid jdoe;

        public LoginTests()
        {
            // Runs before each test, since xUnit builds a new instance for every test.
            TestDomain.Reset();
            jdoe = TestDomain.AddUser("CN=Users", "jdoe", "Jdoe!Pass1");
            Delegate(jdoe);
        }

        private static void Delegate(Guid user)
        {
            // A row in SECURITY_USERS for the user's GUID and domain id is what makes an account
            // delegated; without it even the right password fails.
            DBAccess.ExecuteNonQuery("INSERT INTO SECURITY_USERS (USER_GUID, DOMAIN_ID) VALUES (@GUID, @ID)",
                new DBParameter("GUID", user.ToString()), new DBParameter("ID", TestDomain.Id));
        }

        private static string Refusal(string userName, string password)
        {
            // Any exception type is accepted; only its message, the message key, is returned.
            Exception e = Assert.ThrowsAny<Exception>(() => new UserAuthenticationManager().IsAuthenticated(userName, password, TestDomain.Id));
            return e.Message;
        }

        [Fact]
        public void RightPasswordGivesTheUser()
        {
            IUser user = new UserAuthenticationManager().IsAuthenticated("jdoe", "Jdoe!Pass1", TestDomain.Id);

            Assert.Equal("jdoe", user.UserName);
            Assert.Equal(jdoe.ToString(), user.UserGuid);
            Assert.Equal("test.local", user.UserDomainName);
            Assert.Equal(TestDomain.Id, user.UserDomainId);
        }

        [Fact]
        public void EachRefusalGivesItsMessageKey()
        {
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("jdoe", "wrong"));
            TestDomain.AddUser("CN=Users", "guest1", "Guest!Pass1");
            // The delegation check comes after the password: guest1 is refused as not delegated
            // only with its right password.
            Assert.Equal("USER_NOT_DELEGATED_TO_ADM", Refusal("guest1", "Guest!Pass1"));
            // Without the right password a refusal tells nothing of the account; the directory
            // refuses the password of a disabled or locked account as well.
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("nobody", "x"));
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("guest1", "wrong"));

            // gone is delegated, so its refusals below are not about delegation.
            Delegate(TestDomain.AddUser("CN=Users", "gone", "Gone!Pass1"));
            using (var entry = TestDomain.Entry("CN=gone,CN=Users," + TestDomain.Dn))
            {
                entry.Properties["userAccountControl"].Value = 514;
                entry.CommitChanges();
            }
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("gone", "wrong"));
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("gone", "Gone!Pass1"));

            using (var domain = TestDomain.Entry(TestDomain.Dn))
            {
                // With a lockout threshold of 2, the two bad passwords below lock jdoe, and then
                // even its right password gives LOGIN_FAILED_HDR.
                domain.Properties["lockoutThreshold"].Value = 2;
                domain.CommitChanges();
            }
            Refusal("jdoe", "bad1");
            Refusal("jdoe", "bad2");
            Assert.Equal("LOGIN_FAILED_HDR", Refusal("jdoe", "Jdoe!Pass1"));
        }
    }
}
