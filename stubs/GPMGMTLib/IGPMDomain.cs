// Stand-in for the domain interface of the Group Policy Management COM library GPMGMTLib
// (gpmgmt.dll), which has no counterpart off Windows.
namespace GPMGMTLib
{
    /// <summary>
    /// A domain's restore of GPOs from backups.
    /// </summary>
    public interface IGPMDomain
    {
        GPMResult RestoreGPO(GPMBackup backup, int flags, ref object progress, out object cancel);
    }
}
