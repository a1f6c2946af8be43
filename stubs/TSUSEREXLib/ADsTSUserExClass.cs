// Stand-in for the COM class TSUSEREXLib.ADsTSUserExClass (tsuserex.dll), which has no counterpart off
// Windows: the Terminal Services settings kept in a user's userParameters attribute, in the format of
// [MS-TSTS] 2.3.1 / 2.3.2.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;

namespace TSUSEREXLib
{
    /// <summary>
    /// ADsTSUserEx over the bytes of a userParameters value, which the user object supplies: 96
    /// reserved bytes, the signature 'P' (UTF-16), a property count, then per property its name
    /// length, value length, type 1 (16-bit little-endian each), the name (UTF-16) and the value as
    /// ASCII hex digits (a little-endian DWORD, or ASCII text with its NUL). Setting a property
    /// writes userParameters in the object's cache; the object's commit saves it (a Samba DC takes
    /// this attribute only through SAMR and refuses it over LDAP).
    /// </summary>
    public abstract class ADsTSUserExClass : ADsTSUserEx
    {
        private const uint CfgPresent = 0xB00B1E55;
        private const uint ResetBroken = 0x00040000;
        private const uint ReconnectSame = 0x00020000;
        private const uint LogonDisabled = 0x00010000;
        private const uint AutoClientDrives = 0x00008000;
        private const uint AutoClientLpts = 0x00004000;
        private const uint ForceClientLptDef = 0x00002000;
        private const int ReservedLength = 96;

        /// <summary>
        /// The bytes of the user's userParameters value (null: none).
        /// </summary>
        protected abstract byte[] UserParameters { get; set; }

        public string TerminalServicesProfilePath
        {
            get { return Text("CtxWFProfilePath"); }
            set { SetText("CtxWFProfilePath", value); }
        }

        public string TerminalServicesHomeDirectory
        {
            get { return Text("CtxWFHomeDir"); }
            set { SetText("CtxWFHomeDir", value); }
        }

        public string TerminalServicesHomeDrive
        {
            get { return Text("CtxWFHomeDirDrive"); }
            set { SetText("CtxWFHomeDirDrive", value); }
        }

        public int AllowLogon
        {
            get { return 1 - Flag(LogonDisabled); }
            set { SetFlag(LogonDisabled, value == 0 ? 1 : 0); }
        }

        public int MaxDisconnectionTime
        {
            get { return (int)Number("CtxMaxDisconnectionTime"); }
            set { SetNumber("CtxMaxDisconnectionTime", (uint)value); }
        }

        public int MaxConnectionTime
        {
            get { return (int)Number("CtxMaxConnectionTime"); }
            set { SetNumber("CtxMaxConnectionTime", (uint)value); }
        }

        public int MaxIdleTime
        {
            get { return (int)Number("CtxMaxIdleTime"); }
            set { SetNumber("CtxMaxIdleTime", (uint)value); }
        }

        public int ReconnectionAction
        {
            get { return Flag(ReconnectSame); }
            set { SetFlag(ReconnectSame, value); }
        }

        public int BrokenConnectionAction
        {
            get { return Flag(ResetBroken); }
            set { SetFlag(ResetBroken, value); }
        }

        public int ConnectClientDrivesAtLogon
        {
            get { return Flag(AutoClientDrives); }
            set { SetFlag(AutoClientDrives, value); }
        }

        public int ConnectClientPrintersAtLogon
        {
            get { return Flag(AutoClientLpts); }
            set { SetFlag(AutoClientLpts, value); }
        }

        public int DefaultToMainPrinter
        {
            get { return Flag(ForceClientLptDef); }
            set { SetFlag(ForceClientLptDef, value); }
        }

        public string TerminalServicesWorkDirectory
        {
            get { return Text("CtxWorkDirectory"); }
            set { SetText("CtxWorkDirectory", value); }
        }

        public string TerminalServicesInitialProgram
        {
            get { return Text("CtxInitialProgram"); }
            set { SetText("CtxInitialProgram", value); }
        }

        private uint Number(string name)
        {
            return Number(Read(true), name);
        }

        private static uint Number(Dictionary<string, byte[]> properties, string name)
        {
            byte[] value;
            return properties.TryGetValue(name, out value) && value.Length >= 4 ? BitConverter.ToUInt32(value, 0) : 0;
        }

        private string Text(string name)
        {
            byte[] value;
            return Read(true).TryGetValue(name, out value) ? Encoding.ASCII.GetString(value).TrimEnd('\0') : "";
        }

        private int Flag(uint mask)
        {
            return (Number("CtxCfgFlags1") & mask) != 0 ? 1 : 0;
        }

        private void SetNumber(string name, uint value)
        {
            Write(name, BitConverter.GetBytes(value));
        }

        private void SetText(string name, string value)
        {
            Write(name, Encoding.ASCII.GetBytes((value ?? "") + "\0"));
        }

        private void SetFlag(uint mask, int on)
        {
            uint flags = Number(Read(false), "CtxCfgFlags1");
            SetNumber("CtxCfgFlags1", on != 0 ? flags | mask : flags & ~mask);
        }

        /// <summary>
        /// The properties of userParameters, values decoded, in their order. Without Terminal
        /// Services data (no value, or no signature) the getters throw; a writer starts a new set
        /// with the settings of a new account (client drives and printers connected, main printer).
        /// </summary>
        private Dictionary<string, byte[]> Read(bool mustExist)
        {
            Dictionary<string, byte[]> properties = new Dictionary<string, byte[]>();
            byte[] blob = UserParameters ?? new byte[0];
            if (blob.Length < ReservedLength + 4 || BitConverter.ToUInt16(blob, ReservedLength) != 'P')
            {
                if (mustExist)
                {
                    throw new COMException("The directory property cannot be found in the cache.", unchecked((int)0x8000500D));
                }
                properties["CtxCfgPresent"] = BitConverter.GetBytes(CfgPresent);
                properties["CtxCfgFlags1"] = BitConverter.GetBytes(AutoClientDrives | AutoClientLpts | ForceClientLptDef);
                return properties;
            }
            int count = BitConverter.ToUInt16(blob, ReservedLength + 2);
            int position = ReservedLength + 4;
            for (int i = 0; i < count; i++)
            {
                int nameLength = BitConverter.ToUInt16(blob, position);
                int valueLength = BitConverter.ToUInt16(blob, position + 2);
                string name = Encoding.Unicode.GetString(blob, position + 6, nameLength);
                byte[] value = new byte[valueLength / 2];
                for (int j = 0; j < value.Length; j++)
                {
                    value[j] = byte.Parse(Encoding.ASCII.GetString(blob, position + 6 + nameLength + 2 * j, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                }
                properties[name] = value;
                position += 6 + nameLength + valueLength;
            }
            return properties;
        }

        private void Write(string name, byte[] value)
        {
            Dictionary<string, byte[]> properties = Read(false);
            properties[name] = value;
            Save(UserParameters ?? new byte[0], properties);
        }

        /// <summary>
        /// Writes userParameters: the reserved bytes kept from the old value (spaces for a new
        /// one), then the properties.
        /// </summary>
        private void Save(byte[] old, Dictionary<string, byte[]> properties)
        {
            List<byte> blob = new List<byte>();
            for (int i = 0; i < ReservedLength; i++)
            {
                blob.Add(old.Length >= ReservedLength ? old[i] : (byte)(i % 2 == 0 ? ' ' : 0));
            }
            blob.AddRange(BitConverter.GetBytes((ushort)'P'));
            blob.AddRange(BitConverter.GetBytes((ushort)properties.Count));
            foreach (KeyValuePair<string, byte[]> property in properties)
            {
                byte[] name = Encoding.Unicode.GetBytes(property.Key);
                StringBuilder hex = new StringBuilder();
                foreach (byte b in property.Value)
                {
                    hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                blob.AddRange(BitConverter.GetBytes((ushort)name.Length));
                blob.AddRange(BitConverter.GetBytes((ushort)hex.Length));
                blob.AddRange(BitConverter.GetBytes((ushort)1));
                blob.AddRange(name);
                blob.AddRange(Encoding.ASCII.GetBytes(hex.ToString()));
            }
            UserParameters = blob.ToArray();
        }
    }
}
