// Part of the SQL Server stand-in (see Program.cs): the SQLite collation TSQLDT that the stand-in
// puts on datetime columns, so that comparing one with a text compares dates, as SQL Server does.
using System;
using Mono.Data.Sqlite;

namespace SqlServerStub
{
    /// <summary>
    /// Collation TSQLDT: compares two texts as dates when both are dates, else as texts.
    /// </summary>
    [SqliteFunction(Name = "TSQLDT", FuncType = FunctionType.Collation)]
    public sealed class DateTimeCollation : SqliteFunction
    {
        /// <summary>Compares two values of a datetime column.</summary>
        public override int Compare(string param1, string param2)
        {
            DateTime first;
            DateTime second;
            if (DateTimeFunction.TryParse(param1, out first) && DateTimeFunction.TryParse(param2, out second))
            {
                return first.CompareTo(second);
            }
            return string.CompareOrdinal(param1, param2);
        }
    }
}
