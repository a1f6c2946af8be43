// Stand-in for System.Management.ManagementException, thrown with WMI's own texts ("Not found ",
// "Invalid class ", "Invalid query ", "Invalid namespace ").
namespace System.Management
{
    /// <summary>
    /// A WMI error.
    /// </summary>
    [Serializable]
    public class ManagementException : SystemException
    {
        /// <summary>
        /// Creates the error with WMI's message text.
        /// </summary>
        public ManagementException(string message) : base(message)
        {
        }
    }
}
