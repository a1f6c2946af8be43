using System;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.DataAccess;
using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Office365;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// PowerShell beyond on-premises Exchange: Group Policy script lines (GPOEDITING_POWERSHELL),
    /// Office 365 through the MSOnline module (Office365Provisioning) and Exchange Online through a
    /// remote session (Office365CloudInteractionManager), on the stand-in's in-memory services.
    /// </summary>
    public class PowerShellTests
    {
        private const string Admin = "admin@powershelltests.onmicrosoft.com";
        private const string Password = "Cloud!Pass1";

        [Fact]
        public void GroupPolicyScriptLinesRunAfterTheModuleImport()
        {
            string gpo = "'PowerShellTests " + Guid.NewGuid() + "'";
            string key = " -Key 'HKLM\\Software\\Policies\\PowerShellTests' -ValueName Enabled";

            string set = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "New-GPO -Name " + gpo, "Set-GPRegistryValue -Name " + gpo + key + " -Type DWord -Value 1" });
            string read = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "Get-GPRegistryValue -Name " + gpo + key });
            string missing = new GPOEDITING_POWERSHELL().ExecuteShells(new[] { "Get-GPRegistryValue -Name " + gpo + key + "2" });

            Assert.Equal("Success", set);
            Assert.Equal("Success", read);
            Assert.Equal("", missing);
        }

        [Fact]
        public void Office365UserIsCreatedAndSeenAsExchangeOnlineMailbox()
        {
            Office365Provisioning provisioning = new Office365Provisioning();

            string created = provisioning.ExecutePSCmdlets(Admin, Password, "New-MsolUser -UserPrincipalName Ann.Lee@powershelltests.onmicrosoft.com -DisplayName 'Ann Lee' -Credential", false, null, null, "MANAGE");
            string read = provisioning.ExecutePSCmdlets(Admin, Password, "Get-MsolUser -UserPrincipalName ann.lee@powershelltests.onmicrosoft.com", false, null, null, "VIEW");
            string mailboxes = new Office365CloudInteractionManager().ExecuteExchangeOnlineCmdlets(Admin, Password, "Get-Mailbox", "VIEW");

            Assert.Equal("", created);
            Assert.StartsWith("@{UserPrincipalName=Ann.Lee@powershelltests.onmicrosoft.com; DisplayName=Ann Lee;", read);
            Assert.Equal("@{Name=Ann Lee; Alias=Ann.Lee; PrimarySmtpAddress=Ann.Lee@powershelltests.onmicrosoft.com}" + Environment.NewLine, mailboxes);
        }

        [Fact]
        public void Office365SignInErrorIsReturned()
        {
            new Office365Provisioning().ExecutePSCmdlets(Admin, Password, "Get-MsolUser", false, null, null, "VIEW");

            string result = new Office365Provisioning().ExecutePSCmdlets(Admin, "wrong", "Get-MsolUser", false, null, null, "VIEW");

            Assert.Equal("Authentication Error: Bad username or password.", result);
        }
    }
}
