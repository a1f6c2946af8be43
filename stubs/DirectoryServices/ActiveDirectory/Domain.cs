// Stand-in for System.DirectoryServices.ActiveDirectory.Domain (Mono's throws NotImplementedException):
// a domain of a forest, as its crossRef object in the configuration partition names it.
namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// A domain of a forest.
    /// </summary>
    public class Domain
    {
        internal Domain(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The DNS name of the domain, e.g. "test.local".
        /// </summary>
        public string Name { get; private set; }
    }
}
