/*
 * Checks that ExchangePSCmdlet.GetPSCmdletToPageCode maps a report page code to its Exchange
 * command, putting the searched value in Identity with cmdlet_error as the error variable.
 */
using DalsaTra.ActiveDirectory.PowerShell;
using MireVo.Reports.ReportBase.Utils;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Exchange report command of a report page (ExchangePSCmdlet).
    /// </summary>
    public class ExchangeReportCommandTests
    {
        [Fact]
        public void PageCodeGivesItsCommandWithTheSearchedValue()
        {
            PowerShellCommand[] permission = ExchangePSCmdlet.GetPSCmdletToPageCode("RPT_AD_PERMISSION_PS", "jdoe");
            PowerShellCommand[] folders = ExchangePSCmdlet.GetPSCmdletToPageCode("RPT_EXFOLTREEINFO_PS");

            Assert.Equal("Get-ADPermission", Assert.Single(permission).Command);
            Assert.Equal("jdoe", permission[0].GetParameter("Identity"));
            Assert.Equal("cmdlet_error", permission[0].GetParameter("ErrorVariable"));
            // Without a searched value, the folder tree command uses the fixed Identity shown; an
            // unknown code gives null, not an empty array.
            Assert.Equal(@"\NON_IPM_SUBTREE", Assert.Single(folders).GetParameter("Identity"));
            Assert.Null(ExchangePSCmdlet.GetPSCmdletToPageCode("RPT_UNKNOWN"));
        }
    }
}
