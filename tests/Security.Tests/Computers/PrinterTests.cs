/*
 * Runs PrinterManager against the printers of DC1 in the WMI data reset by the constructor. Run
 * sends one operation to one printer with an empty computer name, and Status reads that printer's
 * PrinterStatus straight back by WQL. Tests cover a pause, a partial printer name, a bulk call
 * with one unknown printer, and listing jobs after a test page.
 */
using System.Collections.Generic;
using DalsaTra.ActiveDirectory.Managers;
using DalsaTra.ActiveDirectory.Objects.WmiObjects;
using DataClasses.Entities;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Printers and print jobs of the domain controller DC1 in the WMI stand-in (PrinterManager); an
    /// empty computer name means the domain's controller.
    /// </summary>
    public class PrinterTests
    {
        private const string LaserJet = "HP LaserJet 4250";
        private readonly PrinterManager manager = new PrinterManager(TestDomain.Id, TestDomain.Admin());

        public PrinterTests()
        {
            Wmi.Reset();
        }

        private TortatiaMessage Run(string printer, string operation)
        {
            return manager.Update(new List<PrinterObject> { new PrinterObject { ComputerName = "", PrinterName = printer, Operation = operation } }, Wmi.Namespace);
        }

        private static string Status(string printer)
        {
            // Takes the first matching row, so the printer must exist under exactly this name or
            // the indexer throws.
            return Wmi.Query("DC1", "SELECT * FROM Win32_Printer WHERE Name='" + printer + "'")[0]["PrinterStatus"].ToString();
        }

        [Fact]
        public void APrinterIsPaused()
        {
            Assert.False(Run(LaserJet, "Pause").IsError);
            Assert.Equal("1", Status(LaserJet));
        }

        [Fact]
        public void ThePrinterIsNamedInFull()
        {
            TortatiaMessage paused = Run("HP", "Pause");

            Assert.True(paused.IsError);
            // A partial name matches no printer, so the call fails and the LaserJet's status stays
            // at 3.
            Assert.Equal("3", Status(LaserJet));
        }

        [Fact]
        public void AnUnknownPrinterInABulkCallIsReportedFailed()
        {
            TortatiaMessage paused = manager.Update(new List<PrinterObject> { new PrinterObject { ComputerName = "", PrinterName = LaserJet, Operation = "Pause" },
                new PrinterObject { ComputerName = "", PrinterName = "No Such Printer", Operation = "Pause" } }, Wmi.Namespace);

            Assert.Equal("BULK_OPERATION_ERR_MSG", paused.Code);
            // One printer is paused and one is unknown, giving counts of 1 and 1 after the
            // Computers label.
            Assert.Equal(new[] { "Computers", "1", "1" }, paused.Parameters);
        }

        [Fact]
        public void OnlyThePrintersJobsAreListed()
        {
            // Printing a test page queues one job on the XPS writer; the listing must hold only
            // that printer's job.
            Run("Microsoft XPS Document Writer", "PrintTestPage");
            List<PrinterObject> jobs = new List<PrinterObject>();

            Assert.False(manager.GetPrinterJobs(new PrinterObject { ComputerName = "", PrinterName = "Microsoft XPS Document Writer" }, ref jobs).IsError);
            PrinterObject job = Assert.Single(jobs);
            Assert.Equal("Test Page", job.Document);
            Assert.Equal("Microsoft XPS Document Writer", job.PrinterName);
        }
    }
}
