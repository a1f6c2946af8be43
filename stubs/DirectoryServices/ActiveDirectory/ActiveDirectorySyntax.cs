// Stand-in for System.DirectoryServices.ActiveDirectory.ActiveDirectorySyntax (Mono's namespace is not
// implemented): the syntax of a schema attribute, with the Windows values.
namespace System.DirectoryServices.ActiveDirectory
{
    /// <summary>
    /// The syntax of an attribute, from its attributeSyntax and oMSyntax.
    /// </summary>
    public enum ActiveDirectorySyntax
    {
        /// <summary>2.5.5.3</summary>
        CaseExactString = 0,
        /// <summary>2.5.5.4</summary>
        CaseIgnoreString = 1,
        /// <summary>2.5.5.6</summary>
        NumericString = 2,
        /// <summary>2.5.5.12</summary>
        DirectoryString = 3,
        /// <summary>2.5.5.10 / 4</summary>
        OctetString = 4,
        /// <summary>2.5.5.15</summary>
        SecurityDescriptor = 5,
        /// <summary>2.5.5.9 / 2</summary>
        Int = 6,
        /// <summary>2.5.5.16</summary>
        Int64 = 7,
        /// <summary>2.5.5.8</summary>
        Bool = 8,
        /// <summary>2.5.5.2</summary>
        Oid = 9,
        /// <summary>2.5.5.11 / 24</summary>
        GeneralizedTime = 10,
        /// <summary>2.5.5.11 / 23</summary>
        UtcTime = 11,
        /// <summary>2.5.5.1</summary>
        DN = 12,
        /// <summary>2.5.5.7</summary>
        DNWithBinary = 13,
        /// <summary>2.5.5.14</summary>
        DNWithString = 14,
        /// <summary>2.5.5.9 / 10</summary>
        Enumeration = 15,
        /// <summary>2.5.5.5 / 22</summary>
        IA5String = 16,
        /// <summary>2.5.5.5 / 19</summary>
        PrintableString = 17,
        /// <summary>2.5.5.17</summary>
        Sid = 18,
        /// <summary>2.5.5.13</summary>
        PresentationAddress = 21,
        /// <summary>2.5.5.10 / 127</summary>
        ReplicaLink = 22
    }
}
