using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// The functional level of a forest (msDS-Behavior-Version of CN=Partitions).
    /// </summary>
    public class ForestFunLevel : EntryObject
    {
        [DirectoryProperty("msDS-Behavior-Version")]
        public int MmsDSBehaviorVersion { get; set; }
    }
}
