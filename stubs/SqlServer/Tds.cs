// Stand-in for SQL Server (not the real product): the TDS 7.4 wire format — packets, request decoding
// (LOGIN7 fields, RPC parameter TYPE_INFO and values) and response tokens (COLMETADATA, ROW, DONE, ERROR, ...).
using System.Globalization;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>One client request: the packets of one type joined up to the end-of-message flag.</summary>
sealed class Message { public byte Type, Status; public byte[] Data; }

static class Wire
{
    public static Message Read(Stream s)
    {
        var hdr = new byte[8]; var body = new MemoryStream(); Message m = null;
        for (;;)
        {
            if (!Fill(s, hdr, 8)) return null;
            int len = (hdr[2] << 8) | hdr[3];
            if (len < 8) throw new IOException("bad TDS packet length");
            var buf = new byte[len - 8];
            if (!Fill(s, buf, buf.Length)) return null;
            if (m == null) m = new Message { Type = hdr[0], Status = hdr[1] };
            body.Write(buf, 0, buf.Length);
            if ((hdr[1] & 1) != 0) { m.Data = body.ToArray(); return m; }
        }
    }

    static bool Fill(Stream s, byte[] b, int n)
    {
        for (int o = 0; o < n;) { int r = s.Read(b, o, n - o); if (r <= 0) return false; o += r; }
        return true;
    }

    /// <summary>Sends a response (type 4, tabular result) split into packets of at most packetSize bytes.</summary>
    public static void Send(Stream s, byte[] data, int packetSize, int spid)
    {
        int max = packetSize - 8, off = 0; byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            var p = new byte[n + 8];
            p[0] = 4; p[1] = (byte)(off + n >= data.Length ? 1 : 0);
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[4] = (byte)(spid >> 8); p[5] = (byte)spid; p[6] = id++;
            Buffer.BlockCopy(data, off, p, 8, n);
            s.Write(p, 0, p.Length); off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Little-endian reader over a request body.</summary>
sealed class TdsReader
{
    readonly byte[] b; public int Pos;
    public TdsReader(byte[] data) { b = data; }
    public bool More => Pos < b.Length;
    public byte Peek => b[Pos];
    public byte U8() => b[Pos++];
    public ushort U16() { var v = BitConverter.ToUInt16(b, Pos); Pos += 2; return v; }
    public int I32() { var v = BitConverter.ToInt32(b, Pos); Pos += 4; return v; }
    public long I64() { var v = BitConverter.ToInt64(b, Pos); Pos += 8; return v; }
    public byte[] Bytes(int n) { var r = new byte[n]; Buffer.BlockCopy(b, Pos, r, 0, n); Pos += n; return r; }
    public string Ucs2(int chars) { var s = Encoding.Unicode.GetString(b, Pos, chars * 2); Pos += chars * 2; return s; }
    public string Rest() => Ucs2((b.Length - Pos) / 2);
    public string BVarChar() => Ucs2(U8());
    /// <summary>ALL_HEADERS (transaction descriptor, request count): TotalLength includes itself.</summary>
    public void SkipAllHeaders() { int total = BitConverter.ToInt32(b, Pos); if (total >= 4 && total <= b.Length - Pos) Pos += total; }

    static readonly Dictionary<byte, int> Fixed = new Dictionary<byte, int> {
        { 0x1F, 0 }, { 0x30, 1 }, { 0x32, 1 }, { 0x34, 2 }, { 0x38, 4 }, { 0x3A, 4 }, { 0x3B, 4 },
        { 0x3C, 8 }, { 0x3D, 8 }, { 0x3E, 8 }, { 0x7A, 4 }, { 0x7F, 8 } };

    /// <summary>Reads TYPE_INFO and the value of one RPC parameter; returns what SQLite stores
    /// (long, double, string, byte[] or null). isText tells a character type.</summary>
    public object ParamValue(out bool isText)
    {
        byte t = U8(); int max = 0; byte scale = 0; byte[] v;
        isText = t == 0xA7 || t == 0xAF || t == 0xE7 || t == 0xEF || t == 0x23 || t == 0x63;
        if (Fixed.TryGetValue(t, out int flen))
        {
            v = Bytes(flen);
            if (t == 0x1F) return null;
            t = t switch { 0x32 => 0x68, 0x3B or 0x3E => 0x6D, 0x3C or 0x7A => 0x6E, 0x3A or 0x3D => 0x6F, _ => 0x26 };
            return Decode(t, v, 0);
        }
        switch (t)
        {
            case 0x24: case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: max = U8(); break;
            case 0x6A: case 0x6C: case 0x37: case 0x3F: max = U8(); U8(); scale = U8(); break;
            case 0x2A: scale = U8(); break;
            case 0x28: break;
            case 0xA5: case 0xAD: max = U16(); break;
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: max = U16(); Pos += 5; break;
            case 0x22: max = I32(); break;
            case 0x23: case 0x63: max = I32(); Pos += 5; break;
            default: throw new SqlError(8016, $"The stand-in does not support parameters of TDS type 0x{t:X2}.");
        }
        if (max == 0xFFFF && t >= 0xA0) v = Plp();
        else if (t == 0x22 || t == 0x23 || t == 0x63) { int n = I32(); v = n < 0 ? null : Bytes(n); }
        else if (t >= 0xA0) { int n = U16(); v = n == 0xFFFF ? null : Bytes(n); }
        else { int n = U8(); v = n == 0 ? null : Bytes(n); }
        return v == null ? null : Decode(t, v, scale);
    }

    byte[] Plp()
    {
        long total = I64(); if (total == -1) return null;
        var ms = new MemoryStream();
        for (int n; (n = I32()) != 0;) ms.Write(Bytes(n), 0, n);
        return ms.ToArray();
    }

    static object Decode(byte t, byte[] v, int scale)
    {
        switch (t)
        {
            case 0x26: return v.Length switch { 1 => (long)v[0], 2 => (long)BitConverter.ToInt16(v, 0), 4 => (long)BitConverter.ToInt32(v, 0), _ => BitConverter.ToInt64(v, 0) };
            case 0x68: return v[0] != 0 ? 1L : 0L;
            case 0x6D: return v.Length == 4 ? (double)BitConverter.ToSingle(v, 0) : BitConverter.ToDouble(v, 0);
            case 0x6E:
                long money = v.Length == 4 ? BitConverter.ToInt32(v, 0) : ((long)BitConverter.ToInt32(v, 0) << 32) | BitConverter.ToUInt32(v, 4);
                return (money / 10000m).ToString(CultureInfo.InvariantCulture);
            case 0x6F:
                var dt = v.Length == 4
                    ? new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(v, 0)).AddMinutes(BitConverter.ToUInt16(v, 2))
                    : new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(v, 0)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(v, 4) / 0.3));
                return dt.ToString(Values.DateTimeFormat, CultureInfo.InvariantCulture);
            case 0x24: return new Guid(v).ToString("D");
            case 0x6A: case 0x6C: case 0x37: case 0x3F:
                var mag = new BigInteger(v.AsSpan(1), isUnsigned: true).ToString().PadLeft(scale + 1, '0');
                var dec = scale == 0 ? mag : mag.Substring(0, mag.Length - scale) + "." + mag.Substring(mag.Length - scale);
                return (v[0] == 0 ? "-" : "") + dec;
            case 0x28: return Date(v, 0).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            case 0x2A:
                return Date(v, v.Length - 3).AddTicks(Time(v, v.Length - 3, scale)).ToString(Values.DateTime2Format, CultureInfo.InvariantCulture);
            case 0xA5: case 0xAD: case 0x22: return v;
            case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(v);
            default: return Encoding.Unicode.GetString(v);
        }
    }

    static DateTime Date(byte[] v, int o) => new DateTime(1, 1, 1).AddDays(v[o] | (v[o + 1] << 8) | (v[o + 2] << 16));
    static long Time(byte[] v, int n, int scale)
    {
        long t = 0; for (int i = n - 1; i >= 0; i--) t = (t << 8) | v[i];
        for (int i = scale; i < 7; i++) t *= 10;
        return t;
    }
}

enum Kind { Int, Bit, Float, Guid, DateTime, DateTime2, Date, Decimal, NVarChar, Binary }

/// <summary>A result column as sent in COLMETADATA. Size: bytes of an int; Plp: (max) string/binary.</summary>
sealed class Column { public string Name; public Kind Kind; public int Size = 4; public bool Plp; public byte Prec = 18, Scale; }

/// <summary>Builds a response token stream.</summary>
sealed class TdsWriter
{
    public const string ServerName = "SqlServerStandIn";
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x00 }; // Latin1_General_CI_AS
    readonly MemoryStream m = new();
    public byte[] ToArray() => m.ToArray();
    public void Append(TdsWriter o) => Raw(o.ToArray());
    public void U8(int v) => m.WriteByte((byte)v);
    public void U16(int v) { U8(v); U8(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Raw(byte[] b) => m.Write(b, 0, b.Length);
    public void BVarChar(string s) { if (s.Length > 255) s = s.Substring(0, 255); U8(s.Length); Raw(Encoding.Unicode.GetBytes(s)); }
    int Begin(int token) { U8(token); int p = (int)m.Position; U16(0); return p; }
    void End(int p) { long e = m.Position; m.Position = p; U16((int)(e - p - 2)); m.Position = e; }

    public void Error(SqlError e) => Message(0xAA, e.Number, e.State, e.Class, e.Message);
    public void Message(int token, int number, int state, int cls, string msg)
    {
        if (msg.Length > 4000) msg = msg.Substring(0, 4000);
        int p = Begin(token); I32(number); U8(state); U8(cls);
        // Each message carries an empty procedure name and line number 1; SQL Server reports the
        // procedure and line where the message arose.
        U16(msg.Length); Raw(Encoding.Unicode.GetBytes(msg)); BVarChar(ServerName); BVarChar(""); I32(1); End(p);
    }
    public void EnvChange(int type, string nv, string ov) { int p = Begin(0xE3); U8(type); BVarChar(nv); BVarChar(ov); End(p); }
    public void EnvChange(int type, byte[] nv, byte[] ov) { int p = Begin(0xE3); U8(type); U8(nv.Length); Raw(nv); U8(ov.Length); Raw(ov); End(p); }
    public void LoginAck()
    {
        int p = Begin(0xAD); U8(1); Raw(new byte[] { 0x74, 0x00, 0x00, 0x04 }); BVarChar(ServerName);
        Raw(new byte[] { 13, 0, 0x0F, 0xA1 }); End(p); // 13.0.4001
    }
    /// <summary>DONE (0xFD), DONEPROC (0xFE), DONEINPROC (0xFF).</summary>
    public void Done(int token, int status, int curCmd, long rows) { U8(token); U16(status); U16(curCmd); I64(rows); }
    public void ReturnStatus(int v) { U8(0x79); I32(v); }

    public void ColMetadata(Column[] cols)
    {
        U8(0x81); U16(cols.Length);
        foreach (var c in cols)
        {
            // The nullable flag is set for every column, including NOT NULL columns and keys; SQL
            // Server sets it from each column's definition.
            I32(0); U16(0x09); // user type; flags: nullable, updateable unknown
            switch (c.Kind)
            {
                case Kind.Int: U8(0x26); U8(c.Size); break;
                case Kind.Bit: U8(0x68); U8(1); break;
                case Kind.Float: U8(0x6D); U8(8); break;
                case Kind.Guid: U8(0x24); U8(16); break;
                case Kind.DateTime: U8(0x6F); U8(8); break;
                case Kind.DateTime2: U8(0x2A); U8(7); break;
                case Kind.Date: U8(0x28); break;
                // Decimal columns always declare 17 bytes, and every value is sent in 17 bytes;
                // SQL Server uses 5, 9, 13 or 17 bytes according to the precision.
                case Kind.Decimal: U8(0x6A); U8(17); U8(c.Prec); U8(c.Scale); break;
                // Strings and binaries that are not (max) always declare 8000 bytes rather than
                // their declared length, so a client sees nvarchar(4000) or varbinary(8000) for
                // every such column.
                case Kind.NVarChar: U8(0xE7); U16(c.Plp ? 0xFFFF : 8000); Raw(Collation); break;
                case Kind.Binary: U8(0xA5); U16(c.Plp ? 0xFFFF : 8000); break;
            }
            BVarChar(c.Name ?? "");
        }
    }

    public void Row(Column[] cols, object[] vals)
    {
        U8(0xD1);
        for (int i = 0; i < cols.Length; i++) Value(cols[i], vals[i]);
    }

    void Value(Column c, object v)
    {
        if (v == null)
        {
            if (c.Kind == Kind.NVarChar || c.Kind == Kind.Binary) { if (c.Plp) I64(-1); else U16(0xFFFF); }
            else U8(0);
            return;
        }
        switch (c.Kind)
        {
            case Kind.Int:
                long l = Values.ToLong(v); U8(c.Size);
                if (c.Size == 8) I64(l); else if (c.Size == 4) I32(checked((int)l)); else if (c.Size == 2) U16(checked((short)l)); else U8(checked((byte)l));
                break;
            case Kind.Bit: U8(1); U8(Values.ToLong(v) != 0 ? 1 : 0); break;
            case Kind.Float: U8(8); I64(BitConverter.DoubleToInt64Bits(Values.ToDouble(v))); break;
            case Kind.Guid: U8(16); Raw(Values.ToGuid(v).ToByteArray()); break;
            case Kind.DateTime:
                var d = Values.ToDateTime(v); long t300 = (long)Math.Round(d.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                int days = (d.Date - new DateTime(1900, 1, 1)).Days;
                if (t300 >= 300L * 86400) { t300 = 0; days++; }
                U8(8); I32(days); I32((int)t300); break;
            case Kind.DateTime2:
                var d2 = Values.ToDateTime(v); U8(8); Bytes(d2.TimeOfDay.Ticks, 5); Bytes((d2.Date - DateTime.MinValue).Days, 3); break;
            case Kind.Date: U8(3); Bytes((Values.ToDateTime(v).Date - DateTime.MinValue).Days, 3); break;
            case Kind.Decimal:
                decimal x = decimal.Round(Values.ToDecimal(v), c.Scale, MidpointRounding.AwayFromZero);
                for (int i = 0; i < c.Scale; i++) x *= 10;
                var bits = decimal.GetBits(decimal.Truncate(x));
                U8(17); U8(x < 0 ? 0 : 1); I32(bits[0]); I32(bits[1]); I32(bits[2]); I32(0); break;
            case Kind.NVarChar: Var(c, Encoding.Unicode.GetBytes(Values.ToText(v))); break;
            case Kind.Binary: Var(c, v as byte[] ?? Encoding.UTF8.GetBytes(Values.ToText(v))); break;
        }
    }

    void Bytes(long v, int n) { for (int i = 0; i < n; i++) U8((int)(v >> (8 * i))); }

    void Var(Column c, byte[] b)
    {
        if (!c.Plp) { U16(b.Length); Raw(b); return; }
        I64(b.Length); if (b.Length > 0) { I32(b.Length); Raw(b); } I32(0);
    }
}

/// <summary>Conversions between SQLite storage values and the types sent, and the column type choice.</summary>
static class Values
{
    public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff", DateTime2Format = "yyyy-MM-dd HH:mm:ss.fffffff";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    public static long ToLong(object v) => v switch
    {
        long l => l, double d => (long)d,
        string s => long.TryParse(s, NumberStyles.Integer, Inv, out long r) ? r : (long)decimal.Parse(s, NumberStyles.Float, Inv),
        _ => throw Bad(v, "integer")
    };
    public static double ToDouble(object v) => v switch { long l => l, double d => d, string s => double.Parse(s, NumberStyles.Float, Inv), _ => throw Bad(v, "float") };
    public static decimal ToDecimal(object v) => v switch { long l => l, double d => (decimal)d, string s => decimal.Parse(s, NumberStyles.Float, Inv), _ => throw Bad(v, "decimal") };
    public static Guid ToGuid(object v) => v switch { string s => Guid.Parse(s), byte[] b when b.Length == 16 => new Guid(b), _ => throw Bad(v, "uniqueidentifier") };
    public static DateTime ToDateTime(object v) => v is string s
        ? DateTime.Parse(s.Replace('T', ' '), Inv, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.NoCurrentDateDefault)
        : throw Bad(v, "datetime");
    public static string ToText(object v) => v switch
    {
        string s => s, long l => l.ToString(Inv), double d => d.ToString("R", Inv), byte[] b => Encoding.UTF8.GetString(b), _ => v.ToString()
    };
    static SqlError Bad(object v, string type) => new SqlError(245, $"Conversion failed when converting the value '{ToText(v)}' to data type {type}.");

    /// <summary>The column type from the declared type (Microsoft.Data.Sqlite GetDataTypeName), else from the values.</summary>
    public static Column MakeColumn(string name, string decl, List<object[]> rows, int i)
    {
        var c = new Column { Name = name };
        string d = (decl ?? "").Trim().Trim('"', '[', ']').ToLowerInvariant(), baseType = d;
        int paren = d.IndexOf('(');
        if (paren >= 0) baseType = d.Substring(0, paren).Trim();
        bool generic = d.Length == 0 || baseType == "integer" || baseType == "any";
        switch (generic ? "" : baseType)
        {
            case "uniqueidentifier": c.Kind = Kind.Guid; break;
            case "bit": c.Kind = Kind.Bit; break;
            case "int": c.Kind = Kind.Int; c.Size = Fits(rows, i) ? 4 : 8; break;
            case "bigint": c.Kind = Kind.Int; c.Size = 8; break;
            case "smallint": c.Kind = Kind.Int; c.Size = 2; break;
            case "tinyint": c.Kind = Kind.Int; c.Size = 1; break;
            case "datetime": case "smalldatetime": c.Kind = Kind.DateTime; break;
            case "datetime2": c.Kind = Kind.DateTime2; break;
            case "date": c.Kind = Kind.Date; break;
            case "float": case "real": case "double": case "double precision": c.Kind = Kind.Float; break;
            case "decimal": case "numeric": case "money": case "smallmoney":
                c.Kind = Kind.Decimal; c.Prec = (byte)(baseType.EndsWith("money") ? 19 : 18); c.Scale = (byte)(baseType.EndsWith("money") ? 4 : 0);
                if (paren >= 0)
                {
                    var ps = d.Substring(paren + 1).TrimEnd(')').Split(',');
                    if (byte.TryParse(ps[0].Trim(), out byte p)) c.Prec = Math.Min(p, (byte)38);
                    if (ps.Length > 1 && byte.TryParse(ps[1].Trim(), out byte s)) c.Scale = s;
                }
                break;
            case "varbinary": case "binary": case "image": case "blob": case "timestamp": case "rowversion":
                c.Kind = Kind.Binary; c.Plp = d.Contains("max") || baseType == "image" || baseType == "blob" || Longest(rows, i) > 8000; break;
            case "nvarchar": case "varchar": case "string": case "nchar": case "char": case "ntext": case "text": case "sysname": case "xml":
            case "character varying": case "clob": case "character": case "varying character": case "native character":
                c.Kind = Kind.NVarChar; c.Plp = d.Contains("max") || baseType == "ntext" || baseType == "text" || baseType == "xml" || Longest(rows, i) > 4000; break;
            // A column with no declared type, such as an expression, takes its type from the
            // values returned, so the same query can report different types on different data, and
            // a column that holds only nulls comes out as int; SQL Server types it from the query
            // alone.
            default:
                object first = null;
                foreach (var r in rows) if (r[i] != null) { first = r[i]; break; }
                if (first is string || first is byte[]) { c.Kind = first is string ? Kind.NVarChar : Kind.Binary; c.Plp = Longest(rows, i) > (first is string ? 4000 : 8000); }
                else if (first is double || rows.Exists(r => r[i] is double)) c.Kind = Kind.Float;
                else { c.Kind = Kind.Int; c.Size = Fits(rows, i) ? 4 : 8; }
                break;
        }
        return c;
    }

    static bool Fits(List<object[]> rows, int i) => rows.TrueForAll(r => !(r[i] is long l) || (l >= int.MinValue && l <= int.MaxValue));
    static int Longest(List<object[]> rows, int i)
    {
        int n = 0;
        foreach (var r in rows) n = Math.Max(n, r[i] is string s ? s.Length : r[i] is byte[] b ? b.Length : 0);
        return n;
    }
}

/// <summary>A server error sent as an ERROR token (class 16 unless said otherwise).</summary>
sealed class SqlError : Exception
{
    public readonly int Number, State, Class;
    public SqlError(int number, string message, int cls = 16, int state = 1) : base(message) { Number = number; Class = cls; State = state; }
}
