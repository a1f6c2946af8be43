namespace DalsaTra.Attributes
{
    /// <summary>
    /// Who defines a directory property: the directory's own schema (System).
    /// </summary>
    public enum PropertySetType
    {
        System
    }
}
