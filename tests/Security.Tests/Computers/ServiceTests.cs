/*
 * Checks WindowsServicesManager against services on the computers in the WMI data reset by the
 * constructor. Details reads one service back through GetWindowServicesDeatails and asserts a
 * single result, so tests change a service with Update or ConfigureService and confirm the change
 * through it. Both WS01 and an empty computer name are used. Bulk calls with an unknown service
 * return BULK_OPERATION_ERR_MSG.
 */
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Windows services of the stand-in's computers (WindowsServicesManager).
    /// </summary>
    public class ServiceTests
    {
        private readonly WindowsServicesManager manager = new WindowsServicesManager(TestDomain.Id, TestDomain.Admin());

        public ServiceTests()
        {
            Wmi.Reset();
        }

        private ServicesObject Details(string computer, string name)
        {
            List<ServicesObject> services = new List<ServicesObject>();
            // Fails the test if the lookup errors or does not yield exactly one service.
            Assert.False(manager.GetWindowServicesDeatails(new ServicesObject { ComputerName = computer, ServiceName = name }, ref services).IsError);
            return Assert.Single(services);
        }

        [Fact]
        public void AStoppedServiceIsShownStopped()
        {
            TortatiaMessage stopped = manager.Update(new List<ServicesObject> { new ServicesObject { ComputerName = "WS01", ServiceName = "Spooler" } }, Wmi.Namespace, "StopService");

            Assert.False(stopped.IsError);
            Assert.Equal("Stopped", Details("WS01", "Spooler").State);
        }

        [Fact]
        public void AnAutomaticServiceAsReadIsConfiguredAgain()
        {
            // The service is sent back as read, with only its display name changed, so
            // ConfigureService must accept the read StartUpType of Auto.
            ServicesObject service = Details("", "W32Time");
            Assert.Equal("Auto", service.StartUpType);
            service.DisplayName = "Time (i11)";
            service.ComputerName = "";

            Assert.False(manager.ConfigureService(new List<ServicesObject> { service }, Wmi.Namespace).IsError);
            Assert.Equal("Time (i11)", Details("", "W32Time").DisplayName);
        }

        [Fact]
        public void AnUnknownServiceInABulkCallIsReportedFailed()
        {
            List<ServicesObject> services = new List<ServicesObject> { new ServicesObject { ComputerName = "WS01", ServiceName = "Spooler" }, new ServicesObject { ComputerName = "WS01", ServiceName = "NoSuchService" } };

            TortatiaMessage stopped = manager.Update(services, Wmi.Namespace, "StopService");
            Assert.Equal("BULK_OPERATION_ERR_MSG", stopped.Code);
            // Spooler stops and NoSuchService fails, giving counts of 1 and 1 after the Computers
            // label.
            Assert.Equal(new[] { "Computers", "1", "1" }, stopped.Parameters);

            // The first item is replaced by Spooler's details as read, with its computer name set
            // again, so the configure call can fail only on the unknown service.
            services[0] = Details("WS01", "Spooler");
            services[0].ComputerName = "WS01";
            Assert.Equal("BULK_OPERATION_ERR_MSG", manager.ConfigureService(services, Wmi.Namespace).Code);
        }

        [Fact]
        public void AFailedControlOrAnUnknownComputerGivesAnError()
        {
            // No computer name is set; starting Fax must fail with
            // UNABLE_TO_PERFORM_OPERATION_MSG.
            TortatiaMessage started = manager.Update(new List<ServicesObject> { new ServicesObject { ServiceName = "Fax" } }, Wmi.Namespace, "StartService");
            Assert.True(started.IsError);
            Assert.Equal("UNABLE_TO_PERFORM_OPERATION_MSG", started.Code);

            List<ServicesObject> services = new List<ServicesObject>();
            // An unknown computer gives an error and leaves the list empty.
            Assert.True(manager.GetWindowServicesDeatails(new ServicesObject { ComputerName = "GHOST", ServiceName = "" }, ref services).IsError);
            Assert.Empty(services);
        }
    }
}
