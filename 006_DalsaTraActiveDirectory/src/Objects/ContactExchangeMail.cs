namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// Part of a Contact mapped from the same directory object.
    /// </summary>
    public class ContactExchangeMail : EntryObject
    {
    }
}
