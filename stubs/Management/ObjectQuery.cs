// Stand-in for System.Management.ObjectQuery: the WQL text of a query, run by ManagementObjectSearcher.
namespace System.Management
{
    /// <summary>
    /// A WQL data query.
    /// </summary>
    public class ObjectQuery
    {
        /// <summary>
        /// Creates a query from its WQL text.
        /// </summary>
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        /// <summary>
        /// The WQL text.
        /// </summary>
        public string QueryString { get; set; }
    }
}
