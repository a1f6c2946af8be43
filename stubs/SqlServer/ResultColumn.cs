// Part of the SQL Server stand-in (see Program.cs): the SQL Server type of one result column, taken
// from the type declared in the schema (or, for an expression, from its SQLite values), and the TDS
// encoding of its metadata and values.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    /// <summary>The TDS type families the stand-in sends.</summary>
    internal enum ColumnKind
    {
        Int, Bit, Float, Decimal, DateTime, DateTime2, Date, Guid, Binary, NVarChar
    }

    /// <summary>
    /// One column of a result set: name, SQL Server type, conversion and encoding of its values.
    /// </summary>
    internal sealed class ResultColumn
    {
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        /// <summary>Column name.</summary>
        public string Name { get; private set; }

        /// <summary>Type family.</summary>
        public ColumnKind Kind { get; private set; }

        /// <summary>Bytes of Int/Float; characters or bytes of NVarChar/Binary, -1 for MAX.</summary>
        public int Size { get; private set; }

        /// <summary>Precision and scale of Decimal.</summary>
        public int Precision { get; private set; }

        /// <summary>Scale of Decimal.</summary>
        public int Scale { get; private set; }

        /// <summary>
        /// The column of the declared type (e.g. "NVARCHAR(255)"); with no declared type, by the SQLite
        /// values (integer: int, or bigint when one does not fit; real: float; blob: varbinary; else nvarchar).
        /// </summary>
        public static ResultColumn Resolve(string name, string declared, IList<object[]> rows, int index)
        {
            ResultColumn c = new ResultColumn { Name = name, Kind = ColumnKind.NVarChar, Size = 4000 };
            Match m = Regex.Match(declared ?? string.Empty, @"^\s*(\w*)\s*(?:\(\s*(-?\d+)\s*(?:,\s*(\d+)\s*)?\))?");
            int first = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0;
            int second = m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0;
            switch (m.Groups[1].Value.ToUpperInvariant())
            {
                case "INT": case "INTEGER": c.Set(ColumnKind.Int, 4); break;
                case "BIGINT": c.Set(ColumnKind.Int, 8); break;
                case "SMALLINT": c.Set(ColumnKind.Int, 2); break;
                case "TINYINT": c.Set(ColumnKind.Int, 1); break;
                case "BIT": c.Set(ColumnKind.Bit, 1); break;
                // The length in parentheses is ignored here, so FLOAT(n) is always sent as an
                // 8-byte float. In SQL Server, FLOAT(1) to FLOAT(24) is a 4-byte real.
                case "FLOAT": case "DOUBLE": c.Set(ColumnKind.Float, 8); break;
                case "REAL": c.Set(ColumnKind.Float, 4); break;
                case "DECIMAL": case "NUMERIC": c.Set(ColumnKind.Decimal, 17, first > 0 ? first : 18, second); break;
                // MONEY and SMALLMONEY go out as decimal(19,4), and SMALLDATETIME goes out as
                // datetime. SQL Server sends these columns as its own money and smalldatetime
                // types.
                case "MONEY": case "SMALLMONEY": c.Set(ColumnKind.Decimal, 17, 19, 4); break;
                case "DATETIME": case "SMALLDATETIME": c.Set(ColumnKind.DateTime, 8); break;
                // DATETIME2 always goes out with scale 7 here, whatever precision is declared,
                // whereas SQL Server reports and encodes the declared scale.
                case "DATETIME2": c.Set(ColumnKind.DateTime2, 8); break;
                case "DATE": c.Set(ColumnKind.Date, 3); break;
                case "UNIQUEIDENTIFIER": c.Set(ColumnKind.Guid, 16); break;
                case "VARBINARY": case "BINARY": c.Set(ColumnKind.Binary, first > 0 && first <= 8000 ? first : -1); break;
                case "IMAGE": case "BLOB": c.Set(ColumnKind.Binary, -1); break;
                // TEXT and NTEXT columns are sent as nvarchar(max) here, whereas SQL Server sends
                // them as its text and ntext types.
                case "TEXT": case "NTEXT": c.Size = -1; break;
                case "": c.FromValues(rows, index); break;
                // Every other declared type, such as VARCHAR or CHAR, becomes nvarchar in this
                // stub. SQL Server sends VARCHAR and CHAR as their own non-Unicode types.
                default: c.Size = first > 0 && first <= 4000 ? first : first == 0 ? 4000 : -1; break;
            }
            return c;
        }

        /// <summary>
        /// Converts a raw SQLite value (long, double, string, byte[] or null) to this column's CLR value,
        /// widening a character or binary column that the value does not fit.
        /// </summary>
        public object Convert(object raw)
        {
            if (raw == null)
            {
                return null;
            }
            CultureInfo inv = CultureInfo.InvariantCulture;
            string text = raw as string;
            try
            {
                switch (Kind)
                {
                    case ColumnKind.Int:
                        return System.Convert.ToInt64(raw, inv);
                    case ColumnKind.Bit:
                        return text != null && !Regex.IsMatch(text, @"^\s*-?\d+\s*$") ? bool.Parse(text.Trim()) : System.Convert.ToInt64(raw, inv) != 0;
                    case ColumnKind.Float:
                        return System.Convert.ToDouble(raw, inv);
                    case ColumnKind.Decimal:
                        return System.Convert.ToDecimal(raw, inv);
                    case ColumnKind.DateTime: case ColumnKind.DateTime2: case ColumnKind.Date:
                        DateTime value;
                        if (!DateTimeFunction.TryParse(raw, out value))
                        {
                            throw new FormatException();
                        }
                        return value;
                    case ColumnKind.Guid:
                        return raw is byte[] ? new Guid((byte[])raw) : new Guid(text);
                    case ColumnKind.Binary:
                        return Fit((raw as byte[]) ?? Encoding.UTF8.GetBytes(System.Convert.ToString(raw, inv)), 8000);
                    default:
                        text = raw is double ? ((double)raw).ToString("R", inv) : raw is byte[] ? Encoding.UTF8.GetString((byte[])raw) : System.Convert.ToString(raw, inv);
                        Fit(text, 4000);
                        return text;
                }
            }
            catch (FormatException)
            {
                string type = Kind == ColumnKind.NVarChar ? "nvarchar" : Kind.ToString().ToLowerInvariant();
                // SQL Server words these errors differently. Its error 245 names the source type,
                // as in "the varchar value 'x'", and its error 241 reads "Conversion failed when
                // converting date and/or time from character string." It also reports a failed
                // decimal conversion as error 8114 rather than 245.
                throw new SqlError(Kind >= ColumnKind.DateTime && Kind <= ColumnKind.Date ? 241 : 245,
                    "Conversion failed when converting the value '" + raw + "' to data type " + type + ".");
            }
        }

        /// <summary>Writes TYPE_INFO of the column (in COLMETADATA).</summary>
        public void WriteTypeInfo(TdsResponse w)
        {
            switch (Kind)
            {
                case ColumnKind.Int: w.Byte(0x26); w.Byte(Size); break;
                case ColumnKind.Bit: w.Byte(0x68); w.Byte(1); break;
                case ColumnKind.Float: w.Byte(0x6D); w.Byte(Size); break;
                case ColumnKind.Decimal: w.Byte(0x6A); w.Byte(17); w.Byte(Precision); w.Byte(Scale); break;
                case ColumnKind.DateTime: w.Byte(0x6F); w.Byte(8); break;
                case ColumnKind.DateTime2: w.Byte(0x2A); w.Byte(7); break;
                case ColumnKind.Date: w.Byte(0x28); break;
                case ColumnKind.Guid: w.Byte(0x24); w.Byte(16); break;
                case ColumnKind.Binary: w.Byte(0xA5); w.UInt16(Size < 0 ? 0xFFFF : Size); break;
                default: w.Byte(0xE7); w.UInt16(Size < 0 ? 0xFFFF : 2 * Size); w.Bytes(TdsResponse.Collation); break;
            }
        }

        /// <summary>Writes one value (as returned by Convert) in the column's TDS form.</summary>
        public void WriteValue(TdsResponse w, object value)
        {
            if (Kind == ColumnKind.Binary || Kind == ColumnKind.NVarChar)
            {
                byte[] data = Kind == ColumnKind.Binary ? (byte[])value : value == null ? null : Encoding.Unicode.GetBytes((string)value);
                if (Size < 0)
                {
                    w.Plp(data);
                }
                else
                {
                    w.UInt16(data == null ? 0xFFFF : data.Length);
                    w.Bytes(data ?? new byte[0]);
                }
                return;
            }
            if (value == null)
            {
                w.Byte(0);
                return;
            }
            w.Byte(Kind == ColumnKind.Decimal ? 17 : Size);
            switch (Kind)
            {
                case ColumnKind.Int:
                    byte[] number = BitConverter.GetBytes((long)value);
                    Array.Resize(ref number, Size);
                    w.Bytes(number);
                    break;
                case ColumnKind.Bit:
                    w.Byte((bool)value ? 1 : 0);
                    break;
                case ColumnKind.Float:
                    w.Bytes(Size == 4 ? BitConverter.GetBytes((float)(double)value) : BitConverter.GetBytes((double)value));
                    break;
                case ColumnKind.Decimal:
                    decimal d = decimal.Round((decimal)value, Scale);
                    w.Byte(d < 0 ? 0 : 1);
                    d = Math.Abs(d);
                    for (int i = 0; i < Scale; i++)
                    {
                        d *= 10;
                    }
                    int[] bits = decimal.GetBits(decimal.Truncate(d));
                    w.Int32(bits[0]);
                    w.Int32(bits[1]);
                    w.Int32(bits[2]);
                    w.Int32(0);
                    break;
                case ColumnKind.DateTime:
                    DateTime time = (DateTime)value;
                    w.Int32((time.Date - SqlEpoch).Days);
                    w.Int32((int)Math.Min(25919999, Math.Round(time.TimeOfDay.Ticks * 3 / 100000.0)));
                    break;
                case ColumnKind.Guid:
                    w.Bytes(((Guid)value).ToByteArray());
                    break;
                default:
                    DateTime date = (DateTime)value;
                    if (Kind == ColumnKind.DateTime2)
                    {
                        byte[] ticks = BitConverter.GetBytes(date.TimeOfDay.Ticks);
                        w.Bytes(new[] { ticks[0], ticks[1], ticks[2], ticks[3], ticks[4] });
                    }
                    byte[] days = BitConverter.GetBytes((int)(date.Date.Ticks / TimeSpan.TicksPerDay));
                    w.Bytes(new[] { days[0], days[1], days[2] });
                    break;
            }
        }

        private void Set(ColumnKind kind, int size, int precision = 0, int scale = 0)
        {
            Kind = kind;
            Size = size;
            Precision = precision;
            Scale = scale;
        }

        private void FromValues(IList<object[]> rows, int index)
        {
            foreach (object[] row in rows)
            {
                object value = row[index];
                if (value is long)
                {
                    long number = (long)value;
                    Set(ColumnKind.Int, Kind == ColumnKind.Int && Size == 8 || number < int.MinValue || number > int.MaxValue ? 8 : 4);
                }
                else if (value != null && Kind != ColumnKind.Int)
                {
                    if (value is double)
                    {
                        Set(ColumnKind.Float, 8);
                    }
                    else if (value is byte[])
                    {
                        Set(ColumnKind.Binary, -1);
                    }
                    return;
                }
            }
        }

        private byte[] Fit(byte[] value, int limit)
        {
            Fit(value.Length, limit);
            return value;
        }

        private void Fit(string value, int limit)
        {
            Fit(value.Length, limit);
        }

        private void Fit(int length, int limit)
        {
            if (Size >= 0 && length > Size)
            {
                Size = length > limit ? -1 : length;
            }
        }
    }
}
