/*
 * Enumerates matching rule kinds: None as zero, then bitwise AND, bitwise OR and in-chain.
 */
namespace DalsaTra.ActiveDirectory.Attributes
{
    public enum MatchingRuleType
    {
        None = 0,
        BitAnd = 1,
        BitOr = 2,
        InChain = 3
    }

}
