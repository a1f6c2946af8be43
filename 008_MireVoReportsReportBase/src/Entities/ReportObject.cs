/*
 * Holds one report row as thirty untyped cells. The column dictionaries in Constants map attribute
 * names to these property names, Column1 for the first attribute and so on.
 */
namespace MireVo.Reports.ReportBase.Entities
{
    /// <summary>
    /// One row of a report: the report attributes map to the columns Column1, Column2 ... in the
    /// order of the report's layout.
    /// </summary>
    public class ReportObject
    {
        /// <summary>
        /// Cells take any object, so a single column may hold strings, numbers or dates; nothing
        /// here converts or formats them.
        /// </summary>
        public object Column1 { get; set; }

        public object Column2 { get; set; }

        public object Column3 { get; set; }

        public object Column4 { get; set; }

        public object Column5 { get; set; }

        public object Column6 { get; set; }

        public object Column7 { get; set; }

        public object Column8 { get; set; }

        public object Column9 { get; set; }

        public object Column10 { get; set; }

        public object Column11 { get; set; }

        public object Column12 { get; set; }

        public object Column13 { get; set; }

        public object Column14 { get; set; }

        public object Column15 { get; set; }

        public object Column16 { get; set; }

        public object Column17 { get; set; }

        public object Column18 { get; set; }

        public object Column19 { get; set; }

        public object Column20 { get; set; }

        public object Column21 { get; set; }

        public object Column22 { get; set; }

        public object Column23 { get; set; }

        public object Column24 { get; set; }

        public object Column25 { get; set; }

        public object Column26 { get; set; }

        public object Column27 { get; set; }

        public object Column28 { get; set; }

        public object Column29 { get; set; }

        /// <summary>
        /// Column30 is the last cell, so a layout can place at most thirty attributes.
        /// </summary>
        public object Column30 { get; set; }
    }
}
