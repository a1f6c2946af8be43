using System.Collections.Generic;
using DalsaTra.Entities;

namespace MireVo.Reports.ReportBase.Entities
{
    /// <summary>
    /// What a report is run with: its page code, the domains (and OUs, by objectGUID) it covers,
    /// the values of its filter controls, the attributes it shows (attribute, column), the user
    /// who runs it and its type (the provider that generates it). An explicit Filter replaces the
    /// page's stored filter.
    /// </summary>
    public class ReportParameters
    {
        public string Filter { get; set; }

        public List<int> Domains { get; set; }

        public List<string> OUs { get; set; }

        public string PageCode { get; set; }

        public List<string> FilterParameters { get; set; }

        public IUser IUser { get; set; }

        public Dictionary<string, string> ReportAttributes { get; set; }

        public ReportType ReportType { get; set; }
    }
}
