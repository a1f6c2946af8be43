/*
 * Numbers the roles 1 to 5, so 0 names no member.
 */
namespace DataClasses.Entities
{
    public enum WF_ContributerType
    {
        REQUESTOR = 1,
        REVIEWER = 2,
        APPROVER = 3,
        EXECUTER = 4,
        GENERALUSER = 5
    }
}
