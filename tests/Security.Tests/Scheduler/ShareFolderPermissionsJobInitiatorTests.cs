using System;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's collection of the shared folders' permissions of the domains' computers
    /// (the WMI stand-in's data file holds the domain controller DC1's shares).
    /// </summary>
    public class ShareFolderPermissionsJobInitiatorTests
    {
        [Fact]
        public void TheSharesOfTheDomainControllerAreCollectedWithTheirPermissions()
        {
            Wmi.Reset();
            object service = Scheduler.Service();
            int domain = TestDomain.Id;
            Scheduler.Sql("INSERT INTO SHARED_FOLDER_PERMISSIONS (DOMAIN_ID, COMPUTER_NAME, SHARE_NAME) VALUES (@D, 'dc1.test.local', 'Removed')", "D", domain);

            Scheduler.Tick(service, "_ShareFolderPermissions_Elapsed");

            Assert.Equal("FullControl", Scheduler.Sql("SELECT ACCESS_MASK FROM SHARED_FOLDER_PERMISSIONS WHERE DOMAIN_ID=@D AND COMPUTER_NAME='dc1.test.local' AND SHARE_NAME='NETLOGON' AND TRUSTEE_NAME='Administrators' AND ACE_TYPE='Allow'", "D", domain));
            Assert.Equal(0, Convert.ToInt32(Scheduler.Sql("SELECT COUNT(*) FROM SHARED_FOLDER_PERMISSIONS WHERE SHARE_NAME='Removed'")));
        }
    }
}
