using DalsaTra.ActiveDirectory.Persistance.PSIntegration.Entities;

namespace DalsaTra.ActiveDirectory.PowerShell
{
    /// <summary>
    /// A PowerShell command with its parameters: PSCmdlets under the name that the PowerShell
    /// callers use.
    /// </summary>
    public class PowerShellCommand : PSCmdlets
    {
        public PowerShellCommand(string command) : base(command)
        {
        }
    }
}
