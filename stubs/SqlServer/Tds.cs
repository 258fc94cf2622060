// Part of the SQL Server stand-in: the TDS tokens and data types that it reads and writes.
using System.Numerics;
using System.Text;

namespace SqlServerStandIn
{
    public enum ColumnKind { Int, BigInt, Bit, Decimal, Float, DateTime, Guid, Binary, Text }

    public class RpcParameter
    {
        public string Name;
        public bool Output;
        public object Value;
        public ColumnKind Kind;
    }

    public class TdsWriter
    {
        /// <summary>SQL_Latin1_General_CP1_CI_AS.</summary>
        public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray() => buffer.ToArray();
        public TdsWriter Byte(byte b) { buffer.WriteByte(b); return this; }
        public TdsWriter Bytes(byte[] b) { buffer.Write(b); return this; }
        public TdsWriter UInt16(ushort v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter UInt16BE(ushort v) => Byte((byte)(v >> 8)).Byte((byte)v);
        public TdsWriter Int32(int v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter UInt64(ulong v) => Bytes(BitConverter.GetBytes(v));
        public TdsWriter BVarChar(string s) => Byte((byte)s.Length).Bytes(Encoding.Unicode.GetBytes(s));
        public TdsWriter UsVarChar(string s) => UInt16((ushort)s.Length).Bytes(Encoding.Unicode.GetBytes(s));

        /// <summary>An ENVCHANGE token with a new value and an empty old one.</summary>
        public void EnvChange(byte type, byte[] value, bool characters)
        {
            Byte(0xE3).UInt16((ushort)(3 + value.Length)).Byte(type).Byte((byte)(characters ? value.Length / 2 : value.Length)).Bytes(value).Byte(0);
        }

        public void Error(int number, string message)
        {
            var server = "SqlServerStandIn";
            Byte(0xAA).UInt16((ushort)(4 + 1 + 1 + 2 + message.Length * 2 + 1 + server.Length * 2 + 1 + 4))
                .Int32(number).Byte(1).Byte(16).UsVarChar(message).BVarChar(server).BVarChar("").Int32(1);
        }

        public void Done(ushort status, long rows, bool more, byte token = 0xFD, ushort command = 0xC1)
        {
            Byte(token).UInt16((ushort)(status | (more ? 1 : 0))).UInt16(command).UInt64((ulong)rows);
        }

        public void ColumnMetadata(IList<(string Name, ColumnKind Kind, byte Scale)> columns)
        {
            Byte(0x81).UInt16((ushort)columns.Count);
            foreach (var column in columns)
            {
                Int32(0).UInt16(0x0009);
                TypeInfo(column.Kind, column.Scale);
                BVarChar(column.Name);
            }
        }

        /// <summary>
        /// Text and binary columns are always described as nvarchar(max) and varbinary(max) with
        /// one fixed collation, and decimals always with precision 38, whereas SQL Server reports
        /// each column's declared type, length, precision and collation.
        /// </summary>
        public void TypeInfo(ColumnKind kind, byte scale)
        {
            switch (kind)
            {
                case ColumnKind.Int: Byte(0x26).Byte(4); break;
                case ColumnKind.BigInt: Byte(0x26).Byte(8); break;
                case ColumnKind.Bit: Byte(0x68).Byte(1); break;
                case ColumnKind.Decimal: Byte(0x6A).Byte(17).Byte(38).Byte(scale); break;
                case ColumnKind.Float: Byte(0x6D).Byte(8); break;
                case ColumnKind.DateTime: Byte(0x6F).Byte(8); break;
                case ColumnKind.Guid: Byte(0x24).Byte(16); break;
                case ColumnKind.Binary: Byte(0xA5).UInt16(0xFFFF); break;
                default: Byte(0xE7).UInt16(0xFFFF).Bytes(Collation); break;
            }
        }

        public void Value(ColumnKind kind, byte scale, object value)
        {
            var isNull = value == null || value is DBNull;
            switch (kind)
            {
                case ColumnKind.Int:
                    if (isNull) Byte(0); else Byte(4).Int32(Convert.ToInt32(value));
                    break;
                case ColumnKind.BigInt:
                    if (isNull) Byte(0); else Byte(8).UInt64((ulong)Convert.ToInt64(value));
                    break;
                case ColumnKind.Bit:
                    if (isNull) Byte(0); else Byte(1).Byte((byte)(Convert.ToBoolean(value) ? 1 : 0));
                    break;
                case ColumnKind.Float:
                    if (isNull) Byte(0); else Byte(8).Bytes(BitConverter.GetBytes(Convert.ToDouble(value)));
                    break;
                case ColumnKind.Decimal:
                    if (isNull) { Byte(0); break; }
                    var number = Math.Round(Convert.ToDecimal(value), scale);
                    var magnitude = BigInteger.Abs(new BigInteger(number * (decimal)Math.Pow(10, scale)));
                    var bytes = new byte[16];
                    magnitude.ToByteArray(true).CopyTo(bytes, 0);
                    Byte(17).Byte((byte)(number < 0 ? 0 : 1)).Bytes(bytes);
                    break;
                case ColumnKind.DateTime:
                    if (isNull) { Byte(0); break; }
                    var when = (DateTime)value;
                    Byte(8).Int32((when.Date - Epoch).Days).Int32((int)Math.Round(when.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond));
                    break;
                case ColumnKind.Guid:
                    if (isNull) Byte(0); else Byte(16).Bytes(((Guid)value).ToByteArray());
                    break;
                default:
                    if (isNull) { UInt64(ulong.MaxValue); break; }
                    var data = kind == ColumnKind.Binary ? (byte[])value : Encoding.Unicode.GetBytes((string)value);
                    UInt64((ulong)data.Length);
                    if (data.Length > 0) Int32(data.Length).Bytes(data);
                    Int32(0);
                    break;
            }
        }
    }

    public class TdsReader
    {
        private static readonly DateTime Epoch = new DateTime(1900, 1, 1);
        private readonly byte[] data;
        public int Position;

        public TdsReader(byte[] data) { this.data = data; }

        public bool AtEnd => Position >= data.Length;
        public byte Peek() => data[Position];
        public byte Byte() => data[Position++];
        public ushort UInt16() { var v = BitConverter.ToUInt16(data, Position); Position += 2; return v; }
        public int Int32() { var v = BitConverter.ToInt32(data, Position); Position += 4; return v; }
        public byte[] Bytes(int count) { var v = data.AsSpan(Position, count).ToArray(); Position += count; return v; }
        public string Unicode(int characters) => Encoding.Unicode.GetString(Bytes(characters * 2));

        public void SkipAllHeaders()
        {
            // ALL_HEADERS (TDS 7.2 and later): its total length comes first and counts itself.
            Position += BitConverter.ToInt32(data, 0);
        }

        public RpcParameter Parameter()
        {
            var parameter = new RpcParameter { Name = Unicode(Byte()) };
            parameter.Output = (Byte() & 0x01) != 0;
            var type = Byte();
            switch (type)
            {
                case 0x26: // INTN
                    Byte();
                    var length = Byte();
                    parameter.Kind = length == 8 ? ColumnKind.BigInt : ColumnKind.Int;
                    parameter.Value = length switch { 0 => null, 1 => (object)(long)Byte(), 2 => (long)(short)UInt16(), 4 => (long)Int32(), _ => BitConverter.ToInt64(Bytes(8)) };
                    break;
                case 0x68: // BITN
                    Byte();
                    parameter.Kind = ColumnKind.Bit;
                    parameter.Value = Byte() == 0 ? null : (object)(Byte() != 0);
                    break;
                case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                    Byte(); Byte();
                    var scale = Byte();
                    parameter.Kind = ColumnKind.Decimal;
                    var size = Byte();
                    if (size > 0)
                    {
                        var positive = Byte() == 1;
                        var magnitude = new BigInteger(Bytes(size - 1), true);
                        var value = (decimal)magnitude / (decimal)Math.Pow(10, scale);
                        parameter.Value = positive ? value : -value;
                    }
                    break;
                case 0x6D: // FLTN
                    Byte();
                    parameter.Kind = ColumnKind.Float;
                    var width = Byte();
                    parameter.Value = width == 0 ? null : width == 4 ? BitConverter.ToSingle(Bytes(4)) : (object)BitConverter.ToDouble(Bytes(8));
                    break;
                case 0x6F: // DATETIMN
                    Byte();
                    parameter.Kind = ColumnKind.DateTime;
                    var dateLength = Byte();
                    if (dateLength == 8) parameter.Value = Epoch.AddDays(Int32()).AddTicks((long)(BitConverter.ToUInt32(Bytes(4)) * (double)TimeSpan.TicksPerSecond / 300));
                    else if (dateLength == 4) parameter.Value = Epoch.AddDays(UInt16()).AddMinutes(UInt16());
                    break;
                case 0x28: case 0x2A: // DATEN, DATETIME2N
                    var timeScale = type == 0x2A ? Byte() : (byte)0;
                    parameter.Kind = ColumnKind.DateTime;
                    var fullLength = Byte();
                    if (fullLength > 0)
                    {
                        var timeBytes = Bytes(fullLength - 3);
                        var ticks = 0L;
                        for (var i = timeBytes.Length - 1; i >= 0; i--) ticks = (ticks << 8) | timeBytes[i];
                        var days = Byte() | (Byte() << 8) | (Byte() << 16);
                        parameter.Value = DateTime.MinValue.AddDays(days).AddTicks(ticks * (long)Math.Pow(10, 7 - timeScale));
                    }
                    break;
                case 0x24: // GUID
                    Byte();
                    parameter.Kind = ColumnKind.Guid;
                    parameter.Value = Byte() == 0 ? null : (object)new Guid(Bytes(16));
                    break;
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: // NVARCHAR, NCHAR, VARCHAR, CHAR
                    var maxLength = UInt16();
                    Bytes(5);
                    parameter.Kind = ColumnKind.Text;
                    var text = Variable(maxLength);
                    // VARCHAR and CHAR bytes are decoded as Latin1 whatever collation came with
                    // the parameter, whereas SQL Server uses that collation's code page.
                    parameter.Value = text == null ? null : type == 0xE7 || type == 0xEF ? Encoding.Unicode.GetString(text) : Encoding.Latin1.GetString(text);
                    break;
                case 0xA5: case 0xAD: // VARBINARY, BINARY
                    parameter.Kind = ColumnKind.Binary;
                    parameter.Value = Variable(UInt16());
                    break;
                default:
                    // Types outside these cases, such as TIME, DATETIMEOFFSET, MONEY or XML, throw
                    // here, whereas SQL Server accepts them as RPC parameters.
                    throw new NotSupportedException($"Parameter type 0x{type:X2} is not supported.");
            }
            return parameter;
        }

        /// <summary>A value of a variable-length type: a short length, or PLP chunks for (max).</summary>
        private byte[] Variable(ushort maxLength)
        {
            if (maxLength != 0xFFFF)
            {
                var length = UInt16();
                return length == 0xFFFF ? null : Bytes(length);
            }
            var total = BitConverter.ToUInt64(Bytes(8));
            if (total == ulong.MaxValue) return null;
            var value = new MemoryStream();
            int chunk;
            while ((chunk = Int32()) > 0) value.Write(Bytes(chunk));
            return value.ToArray();
        }
    }
}
