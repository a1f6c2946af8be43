using DalsaTra.ActiveDirectory.Attributes;

namespace DalsaTra.ActiveDirectory.Objects.WmiObjects
{
    /// <summary>
    /// PrinterObject base class
    /// </summary>
    [DirectoryType("computer")]
    public class PrinterObject : EntryObject
    {
        ///<summary>
        /// ComputerName of printerObject
        /// </summary> 
        [DirectoryProperty("ComputerName", true)]
        public string ComputerName { get; set; }

        ///<summary>
        /// Document of printerObject
        /// </summary> 
        [DirectoryProperty("Document", true)]
        public string Document { get; set; }

        ///<summary>
        /// DriverName of printerObject
        /// </summary> 
        [DirectoryProperty("DriverName", true)]
        public string DriverName { get; set; }

        ///<summary>
        ///  PrinterName of printerObject
        /// </summary> 
        [DirectoryProperty("Name", true)]
        public string PrinterName { get; set; }

        ///<summary>
        /// Owner of printerObject
        /// </summary> 
        [DirectoryProperty("Owner", true)]
        public string Owner { get; set; }

        ///<summary>
        ///TotalPages of printerObject
        /// </summary> 
        [DirectoryProperty("TotalPages", true)]
        public string TotalPages { get; set; }

        ///<summary>
        /// Operation of printerObject
        /// </summary> 
        [DirectoryProperty("Operation", true)]
        public string Operation { get; set; }

    }
}
