/*
 * Abstract base that requires every subclass to supply a PowerShell Pipeline through
 * GetPowershellPipeline and leaves how it is built to the subclass.
 */
using System.Management.Automation.Runspaces;
using System.Management.Automation;
using DalsaTra.ActiveDirectory.Persistance.PowerShell.Entities;

namespace DalsaTra.ActiveDirectory.Persistance.Exchange
{
    public abstract class ExchangeServerBase
    {
        private Pipeline pipeLine;

        public abstract Pipeline GetPowershellPipeline();
   }
}
