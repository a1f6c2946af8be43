// Stand-in for the ADSI coclass ActiveDs.LargeIntegerClass (activeds.tlb), which has no counterpart
// off Windows: the object ADSI hands out for a LargeInteger attribute value (accountExpires, pwdLastSet...).
namespace ActiveDs
{
    /// <summary>
    /// A 64-bit directory value as its high and low 32-bit halves.
    /// </summary>
    public class LargeIntegerClass : LargeInteger
    {
        /// <summary>
        /// Creates the value 0.
        /// </summary>
        public LargeIntegerClass()
        {
        }

        /// <summary>
        /// Creates the value from a 64-bit integer.
        /// </summary>
        public LargeIntegerClass(long value)
        {
            HighPart = (int)(value >> 32);
            LowPart = unchecked((int)value);
        }

        /// <summary>
        /// The upper 32 bits.
        /// </summary>
        public int HighPart { get; set; }

        /// <summary>
        /// The lower 32 bits.
        /// </summary>
        public int LowPart { get; set; }
    }
}
