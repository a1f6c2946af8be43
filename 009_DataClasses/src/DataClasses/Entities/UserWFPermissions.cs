/*
 * Holds one user's four role flags plus a maximum role; an unset WFUserMaxPermission is 0, which
 * names no enum member.
 */
using DataClasses.Entities;

namespace DataClasses.Entities
{
    public class UserWFPermissions
    {
        public string UserID { get; set; }
        public bool IsRequestor { get; set; }
        public bool IsReviewer { get; set; }
        public bool IsApprover { get; set; }
        public bool IsExecutor { get; set; }
        public WF_ContributerType WFUserMaxPermission { get; set; }
    }
}
