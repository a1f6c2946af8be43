/*
 * Declares PowerShellProvider as a ReportProvider subclass that adds no members, so all of its
 * behavior comes from ReportProvider.
 */
using DalsaTra.ActiveDirectory.Persistance.Exchange;
using DalsaTra.ActiveDirectory.PowerShell;
using DalsaTra.ActiveDirectory.Utils;
using MireVo.Reports.ReportBase.Entities;
using DalsaTra.Utils;
using PSProvider = MireVo.Reports.ReportBase.Utils.ExchangePSCmdlet;

namespace MireVo.Reports.ReportBase.Providers
{
    public class PowerShellProvider : ReportProvider
    {
    }
}
