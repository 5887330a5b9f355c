// Part of the SQL Server stand-in (see Program.cs): TDS 7.4 wire pieces — packet framing,
// response tokens, and TYPE_INFO / value encoding for the column and parameter types in use.
using System.Numerics;
using System.Text;
using NpgsqlTypes;

/// <summary>Reads whole client messages and writes whole server messages, split into packets.</summary>
sealed class TdsPackets(Stream s)
{
    public int PacketSize = 4096;

    /// <summary>Next message: packet type, status of its first packet, payload. Null data at end of stream.</summary>
    public (byte Type, byte Status, byte[] Data) Read()
    {
        var ms = new MemoryStream();
        byte type = 0, status = 0;
        for (bool first = true; ; first = false)
        {
            var h = Exact(8);
            if (h == null) return (0, 0, null);
            if (first) { type = h[0]; status = h[1]; }
            var body = Exact(((h[2] << 8) | h[3]) - 8);
            if (body == null) return (0, 0, null);
            ms.Write(body);
            if ((h[1] & 1) != 0) return (type, status, ms.ToArray());
        }
    }

    byte[] Exact(int n)
    {
        var b = new byte[n];
        for (int got = 0; got < n;)
        {
            int r = s.Read(b, got, n - got);
            if (r <= 0) return null;
            got += r;
        }
        return b;
    }

    public void Write(byte type, byte[] data)
    {
        int max = PacketSize - 8, off = 0;
        byte id = 1;
        do
        {
            int n = Math.Min(max, data.Length - off);
            bool last = off + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = type; p[1] = (byte)(last ? 1 : 0);
            // Header bytes 4–5 (SPID) and 7 (window) are left zero here, whereas SQL Server puts
            // the session's SPID in every packet it sends.
            p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Buffer.BlockCopy(data, off, p, 8, n);
            s.Write(p);
            off += n;
        } while (off < data.Length);
        s.Flush();
    }
}

/// <summary>Builds a server response out of tokens.</summary>
sealed class TdsWriter
{
    public readonly MemoryStream Ms = new();
    public readonly BinaryWriter W;
    public TdsWriter() { W = new BinaryWriter(Ms, Encoding.Unicode); }

    public void BVarChar(string v) { W.Write((byte)v.Length); W.Write(Encoding.Unicode.GetBytes(v)); }
    public void UsVarChar(string v) { W.Write((ushort)v.Length); W.Write(Encoding.Unicode.GetBytes(v)); }

    public const ushort DoneMore = 1, DoneError = 2, DoneCount = 0x10, DoneAttn = 0x20;
    public const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

    public void DoneToken(byte token, ushort status, ushort curCmd, long count)
    {
        W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + newValue.Length + oldValue.Length)); W.Write(type);
        W.Write((byte)(type is 7 or 8 or 9 or 10 ? newValue.Length : newValue.Length / 2)); W.Write(newValue);
        W.Write((byte)(type is 7 or 8 or 9 or 10 ? oldValue.Length : oldValue.Length / 2)); W.Write(oldValue);
    }

    public void EnvChange(byte type, string newValue, string oldValue) =>
        EnvChange(type, Encoding.Unicode.GetBytes(newValue), Encoding.Unicode.GetBytes(oldValue));

    public void Error(int number, byte cls, string message, string proc = "")
    {
        var body = new TdsWriter();
        // State is always 1 in this stub, while SQL Server sends the state that belongs to the
        // error raised.
        body.W.Write(number); body.W.Write((byte)1); body.W.Write(cls);
        body.UsVarChar(message.Length > 4000 ? message[..4000] : message);
        // The server name is the fixed text "SqlServerStandIn" and the line number is always 1.
        // SQL Server reports its own instance name and the batch line where the error occurred.
        body.BVarChar("SqlServerStandIn"); body.BVarChar(proc); body.W.Write(1);
        W.Write((byte)0xAA); W.Write((ushort)body.Ms.Length); W.Write(body.Ms.ToArray());
    }

    public void ColMetadata(IList<(string Name, TdsType Type)> cols)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        foreach (var (name, t) in cols)
        {
            // User type 0 and the flags nullable plus updatability unknown are sent for every
            // column. SQL Server reports each column's real nullability, identity and
            // updatability.
            W.Write(0u); W.Write((ushort)(0x0001 | 0x0008)); // nullable, updatable-unknown
            t.WriteInfo(W);
            BVarChar(name);
        }
    }

    public void Row(IList<(string Name, TdsType Type)> cols, object[] values)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(W, values[i]);
    }

    public void ReturnStatus(int v) { W.Write((byte)0x79); W.Write(v); }

    public void ReturnValue(ushort ordinal, string name, TdsType t, object value)
    {
        W.Write((byte)0xAC); W.Write(ordinal); BVarChar(name); W.Write((byte)1);
        W.Write(0u); W.Write((ushort)0); t.WriteInfo(W); t.WriteValue(W, value);
    }
}

/// <summary>One TDS TYPE_INFO, with value reading (parameters) and writing (rows, output parameters).</summary>
sealed class TdsType
{
    public byte T;          // TDS type byte
    public int Len;         // INTN/FLTN/...: value size; char/binary: max bytes, 0xFFFF = MAX (PLP)
    public byte Prec, Scale;
    public byte[] Collation = DefaultCollation;
    public List<TdsType> TvpColumns;   // table-valued parameter columns

    public static readonly byte[] DefaultCollation = [0x09, 0x04, 0xD0, 0x00, 0x34]; // Latin1_General CI_AS
    public const byte IntN = 0x26, BitN = 0x68, DecimalN = 0x6A, NumericN = 0x6C, FltN = 0x6D, MoneyN = 0x6E,
        DateTimeN = 0x6F, DateN = 0x28, TimeN = 0x29, DateTime2N = 0x2A, DateTimeOffsetN = 0x2B, GuidN = 0x24,
        NVarChar = 0xE7, NChar = 0xEF, VarChar = 0xA7, Char = 0xAF, VarBinary = 0xA5, Binary = 0xAD,
        NText = 0x63, Text = 0x23, Image = 0x22, Tvp = 0xF3;

    public static TdsType Of(byte t, int len = 0, byte prec = 0, byte scale = 0) => new() { T = t, Len = len, Prec = prec, Scale = scale };

    bool IsChar => T is NVarChar or NChar or VarChar or Char or NText or Text;
    bool IsUnicode => T is NVarChar or NChar or NText;
    bool IsLong => T is NText or Text or Image;

    public static TdsType ReadInfo(BinaryReader r)
    {
        var t = new TdsType { T = r.ReadByte() };
        switch (t.T)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case GuidN: t.Len = r.ReadByte(); break;
            case DecimalN: case NumericN: t.Len = r.ReadByte(); t.Prec = r.ReadByte(); t.Scale = r.ReadByte(); break;
            case DateN: break;
            case TimeN: case DateTime2N: case DateTimeOffsetN: t.Scale = r.ReadByte(); break;
            case NVarChar: case NChar: case VarChar: case Char: t.Len = r.ReadUInt16(); t.Collation = r.ReadBytes(5); break;
            case VarBinary: case Binary: t.Len = r.ReadUInt16(); break;
            case NText: case Text: t.Len = r.ReadInt32(); t.Collation = r.ReadBytes(5); break;
            case Image: t.Len = r.ReadInt32(); break;
            case Tvp: for (int i = 0; i < 3; i++) r.ReadBytes(r.ReadByte() * 2); break; // db, schema, type name
            default: throw new NotSupportedException($"TDS type 0x{t.T:X2} is not supported by the stand-in");
        }
        return t;
    }

    public void WriteInfo(BinaryWriter w)
    {
        w.Write(T);
        switch (T)
        {
            case IntN: case BitN: case FltN: case MoneyN: case DateTimeN: case GuidN: w.Write((byte)Len); break;
            // The length byte is always 17 here, whatever the precision. SQL Server sends 5, 9, 13
            // or 17 by precision, so clients see the widest size for every decimal column.
            case DecimalN: case NumericN: w.Write((byte)17); w.Write(Prec); w.Write(Scale); break;
            case DateN: break;
            case TimeN: case DateTime2N: case DateTimeOffsetN: w.Write(Scale); break;
            case NVarChar: case NChar: case VarChar: case Char: w.Write((ushort)Len); w.Write(Collation); break;
            case VarBinary: case Binary: w.Write((ushort)Len); break;
            default: throw new NotSupportedException($"TDS type 0x{T:X2} cannot be sent");
        }
    }

    static readonly DateTime Base1900 = new(1900, 1, 1);

    public object ReadValue(BinaryReader r)
    {
        switch (T)
        {
            case IntN:
            {
                int n = r.ReadByte();
                return n switch { 0 => DBNull.Value, 1 => (object)(short)r.ReadByte(), 2 => r.ReadInt16(), 4 => r.ReadInt32(), _ => r.ReadInt64() };
            }
            case BitN: return r.ReadByte() == 0 ? DBNull.Value : r.ReadByte() != 0;
            case FltN: { int n = r.ReadByte(); return n == 0 ? DBNull.Value : n == 4 ? r.ReadSingle() : r.ReadDouble(); }
            case MoneyN:
            {
                int n = r.ReadByte();
                if (n == 0) return DBNull.Value;
                if (n == 4) return r.ReadInt32() / 10000m;
                long hi = r.ReadInt32(); uint lo = r.ReadUInt32();
                return ((hi << 32) | lo) / 10000m;
            }
            case DecimalN: case NumericN:
            {
                int n = r.ReadByte();
                if (n == 0) return DBNull.Value;
                bool pos = r.ReadByte() == 1;
                var mag = new BigInteger(r.ReadBytes(n - 1), isUnsigned: true);
                var d = (decimal)mag;
                for (int i = 0; i < Scale; i++) d /= 10;
                return pos ? d : -d;
            }
            case DateTimeN:
            {
                int n = r.ReadByte();
                if (n == 0) return DBNull.Value;
                if (n == 4) return Base1900.AddDays(r.ReadUInt16()).AddMinutes(r.ReadUInt16());
                int days = r.ReadInt32(); uint t300 = r.ReadUInt32();
                return Base1900.AddDays(days).AddTicks((long)Math.Round(t300 * (10_000_000m / 300m)));
            }
            case DateN: return r.ReadByte() == 0 ? DBNull.Value : DateTime.MinValue.AddDays(Read3(r));
            case TimeN: { int n = r.ReadByte(); return n == 0 ? DBNull.Value : new TimeSpan(ReadTime(r, n)); }
            case DateTime2N:
            {
                int n = r.ReadByte();
                if (n == 0) return DBNull.Value;
                long t = ReadTime(r, n - 3);
                return DateTime.MinValue.AddDays(Read3(r)).AddTicks(t);
            }
            case DateTimeOffsetN:
            {
                int n = r.ReadByte();
                if (n == 0) return DBNull.Value;
                long t = ReadTime(r, n - 5);
                var utc = DateTime.MinValue.AddDays(Read3(r)).AddTicks(t);
                // The stored UTC offset is read and dropped, so the value always comes back with
                // offset zero. SQL Server keeps the client's offset.
                r.ReadInt16();
                return new DateTimeOffset(utc, TimeSpan.Zero);
            }
            case GuidN: { int n = r.ReadByte(); return n == 0 ? DBNull.Value : new Guid(r.ReadBytes(16)); }
            case NVarChar: case NChar: case VarChar: case Char: case VarBinary: case Binary:
            {
                byte[] b;
                if (Len == 0xFFFF) b = ReadPlp(r);
                else { int n = r.ReadUInt16(); b = n == 0xFFFF ? null : r.ReadBytes(n); }
                return b == null ? DBNull.Value : Decode(b);
            }
            case NText: case Text: case Image:
            {
                int n = r.ReadInt32();
                return n == -1 ? DBNull.Value : Decode(r.ReadBytes(n));
            }
            case Tvp: return ReadTvp(r);
        }
        throw new NotSupportedException($"TDS type 0x{T:X2}");
    }

    /// <summary>
    /// Non-Unicode text is always decoded as Latin1, whatever collation bytes came with the type.
    /// SQL Server decodes it with the code page of the column's collation.
    /// </summary>
    object Decode(byte[] b) => !IsChar ? b : IsUnicode ? Encoding.Unicode.GetString(b) : Encoding.Latin1.GetString(b);

    static int Read3(BinaryReader r) { var b = r.ReadBytes(3); return b[0] | (b[1] << 8) | (b[2] << 16); }

    long ReadTime(BinaryReader r, int n)
    {
        var b = r.ReadBytes(n);
        long v = 0;
        for (int i = n - 1; i >= 0; i--) v = (v << 8) | b[i];
        for (int i = Scale; i < 7; i++) v *= 10;
        return v;
    }

    static byte[] ReadPlp(BinaryReader r)
    {
        ulong total = r.ReadUInt64();
        if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        for (uint n; (n = r.ReadUInt32()) != 0;) ms.Write(r.ReadBytes((int)n));
        return ms.ToArray();
    }

    /// <summary>A table-valued parameter: its rows, each an object[] of the column values.</summary>
    List<object[]> ReadTvp(BinaryReader r)
    {
        var rows = new List<object[]>();
        ushort count = r.ReadUInt16();
        TvpColumns = [];
        if (count != 0xFFFF)
            for (int i = 0; i < count; i++)
            {
                r.ReadUInt32(); r.ReadUInt16();
                TvpColumns.Add(ReadInfo(r));
                r.ReadBytes(r.ReadByte() * 2);
            }
        for (byte tok; (tok = r.ReadByte()) != 0;)   // optional ordering tokens
        {
            int n = r.ReadUInt16();
            r.ReadBytes(n * (tok == 0x10 ? 3 : 2));
        }
        while (r.ReadByte() == 1) rows.Add(TvpColumns.Select(c => c.ReadValue(r)).ToArray());
        return rows;
    }

    public void WriteValue(BinaryWriter w, object v)
    {
        bool nul = v == null || v is DBNull;
        switch (T)
        {
            case IntN:
                if (nul) { w.Write((byte)0); break; }
                w.Write((byte)Len);
                var l = Convert.ToInt64(v);
                if (Len == 1) w.Write((byte)l); else if (Len == 2) w.Write((short)l); else if (Len == 4) w.Write((int)l); else w.Write(l);
                break;
            case BitN:
                if (nul) w.Write((byte)0); else { w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v) ? 1 : 0)); }
                break;
            case FltN:
                if (nul) w.Write((byte)0);
                else if (Len == 4) { w.Write((byte)4); w.Write(Convert.ToSingle(v)); }
                else { w.Write((byte)8); w.Write(Convert.ToDouble(v)); }
                break;
            case MoneyN:
                if (nul) { w.Write((byte)0); break; }
                var m = (long)Math.Round(Convert.ToDecimal(v) * 10000m);
                if (Len == 4) { w.Write((byte)4); w.Write((int)m); } else { w.Write((byte)8); w.Write((int)(m >> 32)); w.Write((uint)m); }
                break;
            case DecimalN: case NumericN:
            {
                if (nul) { w.Write((byte)0); break; }
                var d = Math.Round(Convert.ToDecimal(v), Math.Min((int)Scale, 28));
                var bits = decimal.GetBits(d);
                int sc = (bits[3] >> 16) & 0xFF;
                var mag = new BigInteger((uint)bits[0]) | (new BigInteger((uint)bits[1]) << 32) | (new BigInteger((uint)bits[2]) << 64);
                mag *= BigInteger.Pow(10, Scale - sc);
                w.Write((byte)17); w.Write((byte)(d < 0 ? 0 : 1));
                var mb = mag.ToByteArray(isUnsigned: true);
                w.Write(mb); w.Write(new byte[16 - mb.Length]);
                break;
            }
            case DateTimeN:
            {
                if (nul) { w.Write((byte)0); break; }
                var dt = ToDateTime(v);
                long t300 = (long)Math.Round(dt.TimeOfDay.Ticks * 300m / 10_000_000m);
                int days = (dt.Date - Base1900).Days;
                if (t300 >= 25_920_000) { t300 = 0; days++; }
                w.Write((byte)8); w.Write(days); w.Write((uint)t300);
                break;
            }
            case DateN:
                if (nul) { w.Write((byte)0); break; }
                w.Write((byte)3); Write3(w, (ToDateTime(v).Date - DateTime.MinValue).Days);
                break;
            case TimeN:
                if (nul) { w.Write((byte)0); break; }
                // Time is always sent as 5 bytes of raw 100 ns ticks, the scale-7 layout, whatever
                // Scale holds. SQL Server sizes and scales the value by the declared scale.
                // DateTime2N at 357 does the same for its time part.
                w.Write((byte)5); WriteTime(w, v is TimeSpan ts ? ts.Ticks : ToDateTime(v).TimeOfDay.Ticks);
                break;
            case DateTime2N:
            {
                if (nul) { w.Write((byte)0); break; }
                var dt = ToDateTime(v);
                w.Write((byte)8); WriteTime(w, dt.TimeOfDay.Ticks); Write3(w, (dt.Date - DateTime.MinValue).Days);
                break;
            }
            case GuidN:
                if (nul) w.Write((byte)0); else { w.Write((byte)16); w.Write(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray()); }
                break;
            case NVarChar: case NChar: case VarChar: case Char: case VarBinary: case Binary:
            {
                byte[] b = nul ? null : !IsChar ? (byte[])v : (IsUnicode ? Encoding.Unicode : Encoding.Latin1).GetBytes(ToText(v));
                if (Len == 0xFFFF)
                {
                    if (b == null) { w.Write(ulong.MaxValue); break; }
                    w.Write((ulong)b.Length);
                    if (b.Length > 0) { w.Write((uint)b.Length); w.Write(b); }
                    w.Write(0u);
                }
                else if (b == null) w.Write((ushort)0xFFFF);
                else
                {
                    if (b.Length > Len) Array.Resize(ref b, Len);
                    w.Write((ushort)b.Length); w.Write(b);
                }
                break;
            }
            // DateTimeOffsetN, NText, Text and Image values cannot be sent by this stub, unlike
            // SQL Server, which returns all of them in rows and output parameters.
            default: throw new NotSupportedException($"TDS type 0x{T:X2} cannot be sent");
        }
    }

    static DateTime ToDateTime(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        DateTimeOffset o => o.LocalDateTime,
        _ => Convert.ToDateTime(v, System.Globalization.CultureInfo.InvariantCulture),
    };

    static string ToText(object v) => v switch
    {
        bool b => b ? "1" : "0",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF"),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    static void Write3(BinaryWriter w, int v) { w.Write((byte)v); w.Write((byte)(v >> 8)); w.Write((byte)(v >> 16)); }
    static void WriteTime(BinaryWriter w, long ticks) { for (int i = 0; i < 5; i++) { w.Write((byte)ticks); ticks >>= 8; } }

    /// <summary>Npgsql type for a parameter value of this TDS type.</summary>
    public NpgsqlDbType PgType => T switch
    {
        IntN => Len switch { 8 => NpgsqlDbType.Bigint, 4 => NpgsqlDbType.Integer, _ => NpgsqlDbType.Smallint },
        BitN => NpgsqlDbType.Boolean,
        FltN => Len == 4 ? NpgsqlDbType.Real : NpgsqlDbType.Double,
        DecimalN or NumericN or MoneyN => NpgsqlDbType.Numeric,
        DateTimeN or DateTime2N => NpgsqlDbType.Timestamp,
        DateN => NpgsqlDbType.Date,
        TimeN => NpgsqlDbType.Time,
        DateTimeOffsetN => NpgsqlDbType.TimestampTz,
        GuidN => NpgsqlDbType.Uuid,
        VarBinary or Binary or Image => NpgsqlDbType.Bytea,
        Tvp => NpgsqlDbType.Unknown,
        _ => NpgsqlDbType.Text,
    };

    /// <summary>The value as PostgreSQL input text (for untyped parameters, TVP rows).</summary>
    public static string PgText(object v) => v switch
    {
        null or DBNull => null,
        bool b => b ? "true" : "false",
        DateTime d => d.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFF"),
        DateTimeOffset o => o.ToString("yyyy-MM-dd HH:mm:ss.FFFFFFFzzz"),
        byte[] b => "\\x" + Convert.ToHexString(b),
        IFormattable f => f.ToString(null, System.Globalization.CultureInfo.InvariantCulture),
        _ => v.ToString(),
    };

    /// <summary>A TVP's rows as a PostgreSQL array-of-composite literal: {"(a,b)","(c,)"}.</summary>
    public static string TvpLiteral(List<object[]> rows)
    {
        static string Q(string s, bool nullable) =>
            s == null ? (nullable ? "" : "NULL") : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        return "{" + string.Join(",", rows.Select(r => Q("(" + string.Join(",", r.Select(v => Q(PgText(v), true))) + ")", false))) + "}";
    }
}
