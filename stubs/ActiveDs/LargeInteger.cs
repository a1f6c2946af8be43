// Stand-in for the ADSI COM interop type ActiveDs.LargeInteger (activeds.tlb), which has no
// counterpart off Windows: a 64-bit directory value (FILETIME, interval) split into two halves.
namespace ActiveDs
{
    /// <summary>
    /// A 64-bit integer value of a directory attribute, as its high and low 32-bit halves.
    /// </summary>
    public interface LargeInteger
    {
        int HighPart { get; set; }
        int LowPart { get; set; }
    }
}
