/*
 * Drives Office 365 user provisioning and Exchange Online mailbox queries through cmdlet script
 * strings and checks what each call hands back. A user created through Office365Provisioning is
 * read back through the same class and then listed by Office365CloudInteractionManager, so the two
 * classes share one user store. A failed sign-in on the provisioning side comes back as a returned
 * string, while a cmdlet error on the Exchange Online side is thrown.
 */
using System;
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Office365;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// PowerShell beyond on-premises Exchange: Office 365 through the MSOnline module
    /// (Office365Provisioning) and Exchange Online through a remote session
    /// (Office365CloudInteractionManager), on the stand-in's in-memory services.
    /// </summary>
    public class PowerShellTests
    {
        private const string Admin = "admin@powershelltests.onmicrosoft.com";
        private const string Password = "Cloud!Pass1";

        [Fact]
        public void Office365UserIsCreatedAndSeenAsExchangeOnlineMailbox()
        {
            Office365Provisioning provisioning = new Office365Provisioning();

            string created = provisioning.ExecutePSCmdlets(Admin, Password, "New-MsolUser -UserPrincipalName Ann.Lee@powershelltests.onmicrosoft.com -DisplayName 'Ann Lee' -Credential", false, null, null, "MANAGE");
            // The lookup uses an all-lowercase principal name, yet the output keeps the case given
            // at creation, so matching ignores case.
            string read = provisioning.ExecutePSCmdlets(Admin, Password, "Get-MsolUser -UserPrincipalName ann.lee@powershelltests.onmicrosoft.com", false, null, null, "VIEW");
            string mailboxes = new Office365CloudInteractionManager().ExecuteExchangeOnlineCmdlets(Admin, Password, "Get-Mailbox", "VIEW");

            Assert.Equal("", created);
            Assert.StartsWith("@{UserPrincipalName=Ann.Lee@powershelltests.onmicrosoft.com; DisplayName=Ann Lee;", read);
            // The alias is the part of the principal name before the @, and the listing ends with
            // a line break.
            Assert.Equal("@{Name=Ann Lee; Alias=Ann.Lee; PrimarySmtpAddress=Ann.Lee@powershelltests.onmicrosoft.com}" + Environment.NewLine, mailboxes);
        }

        [Fact]
        public void Office365SignInErrorIsReturned()
        {
            new Office365Provisioning().ExecutePSCmdlets(Admin, Password, "Get-MsolUser", false, null, null, "VIEW");

            // A bad password gives the error text as the return value instead of an exception.
            string result = new Office365Provisioning().ExecutePSCmdlets(Admin, "wrong", "Get-MsolUser", false, null, null, "VIEW");

            Assert.Equal("Authentication Error: Bad username or password.", result);
        }

        [Fact]
        public void ExchangeOnlineCmdletErrorIsThrown()
        {
            Exception error = Assert.Throws<Exception>(() => new Office365CloudInteractionManager().ExecuteExchangeOnlineCmdlets(Admin, Password, "Get-Mailbox -Identity", "VIEW"));

            Assert.Contains("Missing an argument for parameter 'Identity'", error.Message);
        }

        [Fact]
        public void ProvisioningResultsWithoutValueCompareAndPrint()
        {
            // Instances built without a value compare equal to each other but not to one holding a
            // value, and print an empty value followed by error code 0.
            Assert.True(new ProvisioningUserResult().Equals(new ProvisioningUserResult()));
            Assert.False(new ProvisioningStringResult().Equals(new ProvisioningStringResult("x")));
            Assert.Equal(" : Operation failed with error code 0", new ProvisioningUserResult().ToString());
            Assert.Equal(" : Operation failed with error code 0", new ProvisioningStringResult().ToString());
        }
    }
}
