// Part of the SQL Server stand-in (see Program.cs): reads a client request (LOGIN7 fields, RPC
// parameters with their TDS type information) from the payload of a TDS message.
using System;
using System.IO;
using System.Text;

namespace SqlServerStub
{
    /// <summary>
    /// Sequential reader over the payload of one client message.
    /// </summary>
    internal sealed class RequestReader
    {
        private static readonly DateTime SqlEpoch = new DateTime(1900, 1, 1);

        private readonly byte[] data;

        /// <summary>Creates a reader at the start of the payload.</summary>
        public RequestReader(byte[] data)
        {
            this.data = data;
        }

        /// <summary>Current offset in the payload.</summary>
        public int Position { get; set; }

        /// <summary>True while unread bytes remain.</summary>
        public bool More
        {
            get { return Position < data.Length; }
        }

        /// <summary>Reads one byte.</summary>
        public byte Byte()
        {
            return data[Position++];
        }

        /// <summary>Reads count bytes.</summary>
        public byte[] Bytes(int count)
        {
            if (count < 0 || Position + count > data.Length)
            {
                throw new InvalidDataException("Truncated TDS request.");
            }
            byte[] value = new byte[count];
            Array.Copy(data, Position, value, 0, count);
            Position += count;
            return value;
        }

        /// <summary>Reads a little-endian 16-bit value.</summary>
        public int UInt16()
        {
            return BitConverter.ToUInt16(Bytes(2), 0);
        }

        /// <summary>Reads a little-endian 32-bit value.</summary>
        public int Int32()
        {
            return BitConverter.ToInt32(Bytes(4), 0);
        }

        /// <summary>Reads count UTF-16 characters.</summary>
        public string Unicode(int count)
        {
            return Encoding.Unicode.GetString(Bytes(2 * count));
        }

        /// <summary>Skips the ALL_HEADERS block that starts a batch or RPC request.</summary>
        public void SkipHeaders()
        {
            Position += BitConverter.ToInt32(data, Position);
        }

        /// <summary>Reads a LOGIN7 text field whose offset and length stand at the given place of the fixed part.</summary>
        public string LoginField(int at, bool password)
        {
            int offset = BitConverter.ToUInt16(data, at);
            int length = BitConverter.ToUInt16(data, at + 2);
            byte[] text = new byte[2 * length];
            Array.Copy(data, offset, text, 0, text.Length);
            for (int i = 0; password && i < text.Length; i++)
            {
                int b = text[i] ^ 0xA5;
                text[i] = (byte)((b >> 4) | ((b & 0x0F) << 4));
            }
            return Encoding.Unicode.GetString(text);
        }

        /// <summary>
        /// Reads TYPE_INFO and the value of one RPC parameter and returns the value as a CLR object
        /// (null for NULL).
        /// </summary>
        public object Value()
        {
            byte type = Byte();
            switch (type)
            {
                case 0x30: case 0x32: case 0x34: case 0x38: case 0x7F: // INT1, BIT, INT2, INT4, INT8
                    return ReadInteger(type == 0x30 || type == 0x32 ? 1 : type == 0x34 ? 2 : type == 0x38 ? 4 : 8, type == 0x32);
                case 0x3B: case 0x3E: // FLT4, FLT8
                    return ReadFloat(type == 0x3B ? 4 : 8);
                case 0x3D: // DATETIME
                    return ReadDateTime(8);
                case 0x26: case 0x68: case 0x6D: case 0x6F: case 0x24: // INTN, BITN, FLTN, DATETIMN, GUID
                {
                    Byte();
                    int length = Byte();
                    if (length == 0)
                    {
                        return null;
                    }
                    return type == 0x26 || type == 0x68 ? ReadInteger(length, type == 0x68)
                        : type == 0x6D ? ReadFloat(length)
                        : type == 0x6F ? ReadDateTime(length)
                        : (object)new Guid(Bytes(16));
                }
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                {
                    Byte();
                    Byte();
                    int scale = Byte();
                    int length = Byte();
                    if (length == 0)
                    {
                        return null;
                    }
                    bool positive = Byte() == 1;
                    byte[] mantissa = new byte[16];
                    Array.Copy(Bytes(length - 1), mantissa, length - 1);
                    // Only the low 12 of the 16 mantissa bytes reach the decimal. This stub
                    // therefore holds numbers up to 96 bits, whereas SQL Server's DECIMAL and
                    // NUMERIC take a precision of up to 38 digits.
                    return new decimal(BitConverter.ToInt32(mantissa, 0), BitConverter.ToInt32(mantissa, 4), BitConverter.ToInt32(mantissa, 8), !positive, (byte)scale);
                }
                case 0x28: case 0x2A: // DATEN, DATETIME2N
                {
                    int scale = type == 0x2A ? Byte() : 0;
                    int length = Byte();
                    if (length == 0)
                    {
                        return null;
                    }
                    byte[] time = new byte[8];
                    Array.Copy(Bytes(length - 3), time, length - 3);
                    byte[] date = new byte[4];
                    Array.Copy(Bytes(3), date, 3);
                    long ticks = BitConverter.ToInt64(time, 0);
                    for (int i = scale; i < 7; i++)
                    {
                        ticks *= 10;
                    }
                    return new DateTime(BitConverter.ToInt32(date, 0) * TimeSpan.TicksPerDay + ticks);
                }
                case 0xA5: case 0xAD: case 0xA7: case 0xAF: case 0xE7: case 0xEF: // (VAR)BINARY, (VAR)CHAR, N(VAR)CHAR
                {
                    int max = UInt16();
                    bool text = type != 0xA5 && type != 0xAD;
                    if (text)
                    {
                        // The five collation bytes are skipped. Decode then reads CHAR, VARCHAR
                        // and TEXT as code page 1252 whatever the collation says, whereas SQL
                        // Server decodes them by the collation's own code page.
                        Bytes(5);
                    }
                    byte[] value = max == 0xFFFF ? Plp() : Short();
                    return Decode(value, type);
                }
                case 0x22: case 0x23: case 0x63: // IMAGE, TEXT, NTEXT
                {
                    Int32();
                    if (type != 0x22)
                    {
                        Bytes(5);
                    }
                    int length = Int32();
                    return length < 0 ? null : Decode(Bytes(length), type);
                }
                default:
                    // Types that SQL Server accepts as RPC parameters are refused here with error
                    // 50000. These include TIMEN, DATETIMEOFFSETN, MONEYN, SQL_VARIANT, XML and
                    // table-valued parameters.
                    throw new SqlError(50000, "The stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private object ReadInteger(int length, bool bit)
        {
            byte[] value = new byte[8];
            Array.Copy(Bytes(length), value, length);
            long number = length == 1 ? value[0] : length == 2 ? BitConverter.ToInt16(value, 0) : length == 4 ? BitConverter.ToInt32(value, 0) : BitConverter.ToInt64(value, 0);
            return bit ? (object)(number != 0) : number;
        }

        private object ReadFloat(int length)
        {
            return length == 4 ? BitConverter.ToSingle(Bytes(4), 0) : BitConverter.ToDouble(Bytes(8), 0);
        }

        private object ReadDateTime(int length)
        {
            if (length == 4)
            {
                return SqlEpoch.AddDays(UInt16()).AddMinutes(UInt16());
            }
            int days = Int32();
            uint ticks = (uint)Int32();
            return SqlEpoch.AddDays(days).AddMilliseconds(Math.Round(ticks * 10 / 3.0));
        }

        private byte[] Short()
        {
            int length = UInt16();
            return length == 0xFFFF ? null : Bytes(length);
        }

        private byte[] Plp()
        {
            long total = BitConverter.ToInt64(Bytes(8), 0);
            if (total == -1)
            {
                return null;
            }
            MemoryStream value = new MemoryStream();
            for (int chunk = Int32(); chunk != 0; chunk = Int32())
            {
                value.Write(Bytes(chunk), 0, chunk);
            }
            return value.ToArray();
        }

        private static object Decode(byte[] value, byte type)
        {
            if (value == null || type == 0xA5 || type == 0xAD || type == 0x22)
            {
                return value;
            }
            bool unicode = type == 0xE7 || type == 0xEF || type == 0x63;
            return (unicode ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(value);
        }
    }
}
