// Stand-ins for the ADSI enumerations of activeds.tlb that the code uses, which have no counterpart
// off Windows: the values of an access control entry's AceType, AceFlags, Flags and AccessMask.
namespace ActiveDs
{
    /// <summary>
    /// AceType of an access control entry.
    /// </summary>
    public enum ADS_ACETYPE_ENUM
    {
        ADS_ACETYPE_ACCESS_ALLOWED = 0,
        ADS_ACETYPE_ACCESS_DENIED = 1,
        ADS_ACETYPE_ACCESS_ALLOWED_OBJECT = 5,
        ADS_ACETYPE_ACCESS_DENIED_OBJECT = 6
    }

    /// <summary>
    /// AceFlags of an access control entry: how it is inherited.
    /// </summary>
    public enum ADS_ACEFLAG_ENUM
    {
        ADS_ACEFLAG_INHERIT_ACE = 0x2,
        ADS_ACEFLAG_INHERIT_ONLY_ACE = 0x8
    }

    /// <summary>
    /// Flags of an object access control entry: which of ObjectType and InheritedObjectType hold.
    /// </summary>
    public enum ADS_FLAGTYPE_ENUM
    {
        ADS_FLAG_OBJECT_TYPE_PRESENT = 0x1,
        ADS_FLAG_INHERITED_OBJECT_TYPE_PRESENT = 0x2
    }

    /// <summary>
    /// Rights of an access mask.
    /// </summary>
    public enum ADS_RIGHTS_ENUM
    {
        ADS_RIGHT_ACTRL_DS_LIST = 0x4,
        ADS_RIGHT_DS_SELF = 0x8,
        ADS_RIGHT_DELETE = 0x10000,
        ADS_RIGHT_WRITE_OWNER = 0x80000
    }
}
