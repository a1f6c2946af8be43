using System;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The scheduler's hourly health check of the domain controllers (DOMAIN_CTRL.STATUS).
    /// </summary>
    public class DCHealthCheckInitiatorTests
    {
        [Fact]
        public void AnsweringControllersAreMarkedActiveAndStoppedOnesInactive()
        {
            object service = Scheduler.Service();
            int domain = TestDomain.Id;
            // The opposite of what the check must find.
            Scheduler.Sql("UPDATE DOMAIN_CTRL SET STATUS=CASE WHEN DOMAIN_CTRL_NAME='127.0.0.1:1' THEN 'Y' ELSE 'N' END");

            Scheduler.Tick(service, "_DCHealthChecker_Elapsed");

            Assert.Equal("Y", Scheduler.Sql("SELECT STATUS FROM DOMAIN_CTRL WHERE DOMAIN_ID=@D", "D", domain));
            // The controller of the domain OTHER listens on no port.
            Assert.Equal("N", Scheduler.Sql("SELECT STATUS FROM DOMAIN_CTRL WHERE DOMAIN_CTRL_NAME='127.0.0.1:1'"));
        }
    }
}
