namespace DalsaTra.ActiveDirectory.Objects.WmiObjects
{
    /// <summary>
    /// A numeric setting of a computer written through WMI (e.g. a registry DWORD).
    /// </summary>
    public class ComputerPropWithWmi : EntryObject
    {
        public uint Value { get; set; }
    }
}
