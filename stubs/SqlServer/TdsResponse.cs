// Part of the SQL Server stand-in (see Program.cs): builds the tokens of one TDS server reply
// and sends them as tabular-result packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStub
{
    /// <summary>
    /// One reply to the client: a token stream sent in packets of the negotiated size.
    /// </summary>
    internal sealed class TdsResponse
    {
        /// <summary>DONE token (end of a batch statement).</summary>
        public const byte DoneToken = 0xFD;

        /// <summary>DONEPROC token (end of a remote procedure call).</summary>
        public const byte DoneProcToken = 0xFE;

        /// <summary>DONEINPROC token (end of a statement inside a procedure call).</summary>
        public const byte DoneInProcToken = 0xFF;

        /// <summary>SQL_Latin1_General_CP1_CI_AS, the collation of every character column.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream buffer = new MemoryStream();

        /// <summary>Writes one byte.</summary>
        public void Byte(int value)
        {
            buffer.WriteByte((byte)value);
        }

        /// <summary>Writes raw bytes.</summary>
        public void Bytes(byte[] value)
        {
            buffer.Write(value, 0, value.Length);
        }

        /// <summary>Writes a little-endian 16-bit value.</summary>
        public void UInt16(int value)
        {
            Byte(value);
            Byte(value >> 8);
        }

        /// <summary>Writes a little-endian 32-bit value.</summary>
        public void Int32(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>Writes a little-endian 64-bit value.</summary>
        public void Int64(long value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        /// <summary>Writes a text with a one-byte length in characters.</summary>
        public void BVarChar(string value)
        {
            Byte(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Writes a text with a two-byte length in characters.</summary>
        public void UsVarChar(string value)
        {
            UInt16(value.Length);
            Bytes(Encoding.Unicode.GetBytes(value));
        }

        /// <summary>Writes a value as PLP chunks (the form of the MAX types); null as the PLP null.</summary>
        public void Plp(byte[] value)
        {
            if (value == null)
            {
                Int64(-1);
                return;
            }
            Int64(value.Length);
            if (value.Length > 0)
            {
                Int32(value.Length);
                Bytes(value);
            }
            Int32(0);
        }

        /// <summary>Writes the PRELOGIN answer: version 15.0.2000, no encryption, no MARS.</summary>
        public void PreLogin()
        {
            byte[] options = { 0, 1, 2, 4 };
            byte[] lengths = { 6, 1, 1, 1 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                Bytes(new byte[] { options[i], (byte)(offset >> 8), (byte)offset, 0, lengths[i] });
                offset += lengths[i];
            }
            Bytes(new byte[] { 0xFF, 15, 0, 0x07, 0xD0, 0, 0, 2, 0, 0 });
        }

        /// <summary>Writes an ENVCHANGE token with text values (database, packet size).</summary>
        public void EnvChange(int type, string newValue, string oldValue)
        {
            Byte(0xE3);
            UInt16(3 + 2 * (newValue.Length + oldValue.Length));
            Byte(type);
            BVarChar(newValue);
            BVarChar(oldValue);
        }

        /// <summary>Writes the ENVCHANGE token of the SQL collation.</summary>
        public void EnvChangeCollation()
        {
            Byte(0xE3);
            UInt16(3 + Collation.Length);
            Byte(7);
            Byte(Collation.Length);
            Bytes(Collation);
            Byte(0);
        }

        /// <summary>Writes LOGINACK for TDS 7.4.</summary>
        public void LoginAck()
        {
            const string Program = "Microsoft SQL Server";
            Byte(0xAD);
            UInt16(1 + 4 + 1 + 2 * Program.Length + 4);
            Bytes(new byte[] { 1, 0x74, 0, 0, 4 });
            BVarChar(Program);
            Bytes(new byte[] { 15, 0, 0x07, 0xD0 });
        }

        /// <summary>Writes an ERROR token.</summary>
        public void Error(int number, int errorClass, string message)
        {
            const string Server = "SqlServerStub";
            Byte(0xAA);
            UInt16(4 + 1 + 1 + 2 + 2 * message.Length + 1 + 2 * Server.Length + 1 + 4);
            Int32(number);
            Byte(1);
            Byte(errorClass);
            UsVarChar(message);
            BVarChar(Server);
            BVarChar(string.Empty);
            Int32(1);
        }

        /// <summary>Writes a DONE, DONEPROC or DONEINPROC token.</summary>
        public void Done(byte token, int status, int command, long count)
        {
            Byte(token);
            UInt16(status);
            UInt16(command);
            Int64(count);
        }

        /// <summary>Writes RETURNSTATUS.</summary>
        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int32(value);
        }

        /// <summary>Writes COLMETADATA for the columns of a result set.</summary>
        public void Columns(IList<ResultColumn> columns)
        {
            Byte(0x81);
            UInt16(columns.Count);
            foreach (ResultColumn column in columns)
            {
                Int32(0);
                UInt16(0x0009);
                column.WriteTypeInfo(this);
                BVarChar(column.Name);
            }
        }

        /// <summary>Writes one ROW of a result set.</summary>
        public void Row(IList<ResultColumn> columns, object[] values)
        {
            Byte(0xD1);
            for (int i = 0; i < columns.Count; i++)
            {
                columns[i].WriteValue(this, values[i]);
            }
        }

        /// <summary>Sends the reply as packets of type 4 (tabular result), the last one marked end of message.</summary>
        public void Send(Stream stream, int packetSize, int spid)
        {
            byte[] data = buffer.ToArray();
            int chunk = packetSize - 8;
            int packetId = 1;
            for (int offset = 0; offset == 0 || offset < data.Length; offset += chunk)
            {
                int length = Math.Min(chunk, data.Length - offset);
                bool last = offset + length >= data.Length;
                byte[] packet = new byte[length + 8];
                packet[0] = 4;
                packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[4] = (byte)(spid >> 8);
                packet[5] = (byte)spid;
                packet[6] = (byte)packetId++;
                Array.Copy(data, offset, packet, 8, length);
                stream.Write(packet, 0, packet.Length);
            }
            stream.Flush();
        }
    }
}
