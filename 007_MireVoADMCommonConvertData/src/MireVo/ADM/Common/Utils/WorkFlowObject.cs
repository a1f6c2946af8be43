using System.Collections.Generic;

namespace MireVo.ADM.Common.Utils
{
    /// <summary>
    /// A workflow request: the change a user asks for on a directory object, to be reviewed before
    /// it is made.
    /// </summary>
    public class WorkFlowObject
    {
        public string ActionType { get; set; }
        public int DomainId { get; set; }
        public string ObjectGuid { get; set; }
        public string ObjectName { get; set; }
        public string ObjectType { get; set; }
        public int PageId { get; set; }
        public string RequestedBy { get; set; }
        public string WorkFlowDescription { get; set; }
        public string WorkFlowStatus { get; set; }
        public Dictionary<string, object> MiscRequestParams { get; set; }
        public object WorkFlowRequestObject { get; set; }
    }
}
