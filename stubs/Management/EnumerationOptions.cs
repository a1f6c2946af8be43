// Stand-in for System.Management.EnumerationOptions: the stand-in WMI returns whole result lists, so the
// options are only kept.
namespace System.Management
{
    /// <summary>
    /// Options of a WMI enumeration.
    /// </summary>
    public class EnumerationOptions
    {
        /// <summary>
        /// Whether only the named class is asked for, without its providers' derivation.
        /// </summary>
        public bool DirectRead { get; set; }

        /// <summary>
        /// Whether the call returns before the enumeration is complete.
        /// </summary>
        public bool ReturnImmediately { get; set; }
    }
}
