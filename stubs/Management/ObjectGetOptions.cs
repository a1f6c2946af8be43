// Stand-in for System.Management.ObjectGetOptions: the type of ManagementClass's third constructor argument.
namespace System.Management
{
    /// <summary>
    /// Options of reading a WMI object.
    /// </summary>
    public class ObjectGetOptions
    {
    }
}
