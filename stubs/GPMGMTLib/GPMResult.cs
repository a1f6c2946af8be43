// Stand-in for the result object of the Group Policy Management COM library GPMGMTLib (gpmgmt.dll),
// which has no counterpart off Windows.
namespace GPMGMTLib
{
    /// <summary>
    /// What an operation gave: a report's text, a new backup, a restored or copied GPO.
    /// </summary>
    public class GPMResult
    {
        internal GPMResult(object result)
        {
            Result = result;
        }

        public object Result { get; private set; }
    }
}
