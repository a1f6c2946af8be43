// Part of the System.DirectoryServices stand-in (Mono's is incomplete): the few BER encodings that the
// AD control values need (paged results, DirSync, SD flags), written by hand as the Windows
// BerConverter would.
using System.Collections.Generic;
using System.IO;

namespace System.DirectoryServices
{
    /// <summary>
    /// Encodes and decodes flat BER sequences of INTEGERs and OCTET STRINGs.
    /// </summary>
    internal static class Ber
    {
        /// <summary>
        /// SEQUENCE of the given items; an item is an int/long (INTEGER) or a byte[] (OCTET STRING).
        /// </summary>
        internal static byte[] Sequence(params object[] items)
        {
            MemoryStream body = new MemoryStream();
            foreach (object item in items)
            {
                byte[] data = item as byte[];
                if (data != null)
                {
                    Write(body, 0x04, data);
                }
                else
                {
                    long v = Convert.ToInt64(item);
                    int n = 1;
                    while (n < 8 && (v >> (8 * n - 1)) != 0 && (v >> (8 * n - 1)) != -1)
                    {
                        n++;
                    }
                    byte[] num = new byte[n];
                    for (int i = 0; i < n; i++)
                    {
                        num[n - 1 - i] = (byte)(v >> (8 * i));
                    }
                    Write(body, 0x02, num);
                }
            }
            MemoryStream seq = new MemoryStream();
            Write(seq, 0x30, body.ToArray());
            return seq.ToArray();
        }

        /// <summary>
        /// The items of a SEQUENCE: INTEGERs as long, everything else as byte[].
        /// </summary>
        internal static List<object> Read(byte[] data)
        {
            List<object> items = new List<object>();
            int pos = 1;
            ReadLength(data, ref pos);
            while (pos < data.Length)
            {
                byte tag = data[pos++];
                int len = ReadLength(data, ref pos);
                if (tag == 0x02)
                {
                    long v = (sbyte)data[pos];
                    for (int i = 1; i < len; i++)
                    {
                        v = (v << 8) | data[pos + i];
                    }
                    items.Add(v);
                }
                else
                {
                    byte[] value = new byte[len];
                    Array.Copy(data, pos, value, 0, len);
                    items.Add(value);
                }
                pos += len;
            }
            return items;
        }

        private static int ReadLength(byte[] data, ref int pos)
        {
            int len = data[pos++];
            if (len < 0x80)
            {
                return len;
            }
            int bytes = len & 0x7f;
            len = 0;
            for (int i = 0; i < bytes; i++)
            {
                len = (len << 8) | data[pos++];
            }
            return len;
        }

        private static void Write(MemoryStream s, byte tag, byte[] value)
        {
            s.WriteByte(tag);
            int len = value.Length;
            if (len < 0x80)
            {
                s.WriteByte((byte)len);
            }
            else
            {
                int n = len > 0xffffff ? 4 : len > 0xffff ? 3 : len > 0xff ? 2 : 1;
                s.WriteByte((byte)(0x80 | n));
                for (int i = n - 1; i >= 0; i--)
                {
                    s.WriteByte((byte)(len >> (8 * i)));
                }
            }
            s.Write(value, 0, len);
        }
    }
}
