/*
 * Four independent role flags, each false until set; no constructor or logic.
 */
namespace DataClasses.Entities
{
    public class WorkflowConfig
    {
        public bool Requestor { get; set; }
        public bool Reviewer { get; set; }
        public bool Approver { get; set; }
        public bool Executor { get; set; }


    }
}
