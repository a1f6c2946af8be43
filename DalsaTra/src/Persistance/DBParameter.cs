namespace DalsaTra.Persistance
{
    /// <summary>
    /// A named value of a parameterised statement run through DBAccess. The name may be given with
    /// or without its leading '@'.
    /// </summary>
    public class DBParameter
    {
        public DBParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }
}
