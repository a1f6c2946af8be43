namespace DalsaTra.ActiveDirectory.Objects
{
    /// <summary>
    /// How Resultant Set of Policy is found: simulated for a user and computer placed in given
    /// containers, or as logged for a user on a computer.
    /// </summary>
    public enum RSoPMode
    {
        Planning,
        Logging
    }
}
