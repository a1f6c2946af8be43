/*
 * Describes a message as a code, a description and a parameter list. TortatiaMessage adds an error
 * flag and a list of details, and each detail has the same three fields plus Type and Column; both
 * lists start null.
 */
using System;
using System.Collections.Generic;

namespace DataClasses.Entities
{

    public class TortatiaMessageBase
    {
        public string Code { get; set; }
        public string Description { get; set; }
        public List<string> Parameters { get; set; }

    }

    public class TortatiaMessage : TortatiaMessageBase
    {
        public List<TortatiaMessageDetails> MessageDetails { get; set; }

        /// <summary>
        /// True when the message reports a failure.
        /// </summary>
        public bool IsError { get; set; }
    }

    public class TortatiaMessageDetails : TortatiaMessageBase
    {
        public string Type { get; set; }
        public string Column { get; set; }
    }

}
