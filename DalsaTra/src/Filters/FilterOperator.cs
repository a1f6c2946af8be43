namespace DalsaTra.Filters
{
    /// <summary>
    /// How a path or filter part joins an attribute and a value: None takes the value as it is,
    /// Equal gives attribute=value.
    /// </summary>
    public enum FilterOperator
    {
        None,
        Equal
    }
}
