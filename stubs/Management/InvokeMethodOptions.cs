// Stand-in for System.Management.InvokeMethodOptions: passed to InvokeMethod, no option is used.
namespace System.Management
{
    /// <summary>
    /// Options of a WMI method call.
    /// </summary>
    public class InvokeMethodOptions
    {
    }
}
