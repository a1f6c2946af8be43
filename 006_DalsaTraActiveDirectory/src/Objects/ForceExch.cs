namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// The domain controller Exchange is to use.
    /// </summary>
    public class ForceExch : EntryObject
    {
        public string PreferredServer { get; set; }
    }
}
