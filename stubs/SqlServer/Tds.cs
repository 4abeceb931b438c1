// Stand-in for Microsoft SQL Server: TDS 7.4 packets, tokens, type descriptors and value encoding.
using System.Globalization;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>A TDS TYPE_INFO: type id, maximum length (0xFFFF = MAX, sent as PLP), precision and scale.</summary>
sealed class TypeInfo
{
    public byte Id; public int Len; public byte Prec, Scale;
    /// <summary>
    /// Every character column is described with this one fixed collation, whereas SQL Server sends
    /// each column's own collation.
    /// </summary>
    public static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
    public TypeInfo(byte id, int len = 0, byte prec = 0, byte scale = 0) { Id = id; Len = len; Prec = prec; Scale = scale; }
    public bool ByteLen => Id is 0x26 or 0x68 or 0x6D or 0x6E or 0x6F or 0x24 or 0x6A or 0x6C;
    public bool ShortLen => Id is 0xE7 or 0xA7 or 0xEF or 0xAF or 0xA5 or 0xAD;
    public bool HasCollation => Id is 0xE7 or 0xA7 or 0xEF or 0xAF;
    public bool Plp => ShortLen && Len == 0xFFFF;
    public bool Unicode => Id is 0xE7 or 0xEF;
    /// <summary>ntext, text and image: what SqlClient sends for a statement or value past 4000 characters.</summary>
    public bool LongLen => Id is 0x63 or 0x23 or 0x22;
    static int TimeBytes(int scale) => scale <= 2 ? 3 : scale <= 4 ? 4 : 5;

    public static TypeInfo Read(byte[] b, ref int p)
    {
        var t = new TypeInfo(b[p++]);
        if (t.ByteLen) { t.Len = b[p++]; if (t.Id is 0x6A or 0x6C) { t.Prec = b[p++]; t.Scale = b[p++]; } }
        else if (t.ShortLen) { t.Len = BitConverter.ToUInt16(b, p); p += 2; if (t.HasCollation) p += 5; }
        else if (t.Id is 0x29 or 0x2A or 0x2B) t.Scale = b[p++];
        else if (t.LongLen) { t.Len = BitConverter.ToInt32(b, p); p += t.Id == 0x22 ? 4 : 9; }
        else if (t.Id != 0x28) throw new TdsError($"The stand-in does not accept parameters of TDS type 0x{t.Id:X2}.", 8016);
        return t;
    }

    public void Write(BinaryWriter w)
    {
        w.Write(Id);
        if (ByteLen) { w.Write((byte)Len); if (Id is 0x6A or 0x6C) { w.Write(Prec); w.Write(Scale); } }
        else if (ShortLen) { w.Write((ushort)Len); if (HasCollation) w.Write(Collation); }
        else if (Id is 0x29 or 0x2A or 0x2B) w.Write(Scale);
    }

    /// <summary>Reads one value of this type; returns null for a TDS NULL.</summary>
    public object ReadValue(byte[] b, ref int p)
    {
        byte[] data;
        if (Plp)
        {
            ulong total = BitConverter.ToUInt64(b, p); p += 8;
            if (total == ulong.MaxValue) return null;
            var ms = new MemoryStream();
            for (int n; (n = BitConverter.ToInt32(b, p)) != 0; p += 4 + n) ms.Write(b, p + 4, n);
            p += 4; data = ms.ToArray();
        }
        else if (LongLen)
        {
            int n = BitConverter.ToInt32(b, p); p += 4;
            if (n == -1) return null;
            data = b[p..(p + n)]; p += n;
        }
        else if (ShortLen)
        {
            int n = BitConverter.ToUInt16(b, p); p += 2;
            if (n == 0xFFFF) return null;
            data = b[p..(p + n)]; p += n;
        }
        else
        {
            int n = b[p++];
            if (n == 0) return null;
            data = b[p..(p + n)]; p += n;
        }
        switch (Id)
        {
            case 0x26: return data.Length switch { 1 => (long)data[0], 2 => BitConverter.ToInt16(data), 4 => BitConverter.ToInt32(data), _ => BitConverter.ToInt64(data) };
            case 0x68: return data[0] != 0;
            case 0x6D: return data.Length == 4 ? BitConverter.ToSingle(data) : BitConverter.ToDouble(data);
            case 0x6E: return (data.Length == 4 ? BitConverter.ToInt32(data) : ((long)BitConverter.ToInt32(data) << 32) | BitConverter.ToUInt32(data, 4)) / 10000m;
            case 0x6A: case 0x6C:
                var mag = new BigInteger(data.AsSpan(1), isUnsigned: true);
                var digits = mag.ToString().PadLeft(Scale + 1, '0');
                return decimal.Parse((data[0] == 1 ? "" : "-") + digits[..^Scale] + "." + digits[^Scale..] + "0", CultureInfo.InvariantCulture);
            case 0x6F:
                if (data.Length == 4) return new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(data)).AddMinutes(BitConverter.ToUInt16(data, 2));
                return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(data)).AddTicks((long)Math.Round(BitConverter.ToUInt32(data, 4) * (TimeSpan.TicksPerSecond / 300.0)));
            case 0x24: return new Guid(data);
            case 0x28: return DateTime.MinValue.AddDays(Int(data, 0, 3));
            case 0x29: return new TimeSpan(Int(data, 0, data.Length) * (long)Math.Pow(10, 7 - Scale));
            case 0x2A:
                int tb = data.Length - 3;
                return DateTime.MinValue.AddDays(Int(data, tb, 3)).AddTicks(Int(data, 0, tb) * (long)Math.Pow(10, 7 - Scale));
            case 0xE7: case 0xEF: case 0x63: return Encoding.Unicode.GetString(data);
            // varchar and text are decoded as Latin-1 whatever collation the client sent, whereas
            // SQL Server uses the code page of that collation.
            case 0xA7: case 0xAF: case 0x23: return Encoding.Latin1.GetString(data);
            case 0xA5: case 0xAD: case 0x22: return data;
        }
        throw new TdsError($"The stand-in does not accept parameters of TDS type 0x{Id:X2}.", 8016);
    }

    static long Int(byte[] d, int at, int n) { long v = 0; for (int i = n - 1; i >= 0; i--) v = (v << 8) | d[at + i]; return v; }
    static void Int(BinaryWriter w, long v, int n) { for (int i = 0; i < n; i++) w.Write((byte)(v >> (8 * i))); }

    /// <summary>Writes a value (any CLR value PostgreSQL gave back) in this type.</summary>
    public void WriteValue(BinaryWriter w, object v)
    {
        if (v == null)
        {
            if (Plp) w.Write(ulong.MaxValue); else if (ShortLen) w.Write((ushort)0xFFFF); else w.Write((byte)0);
            return;
        }
        var inv = CultureInfo.InvariantCulture;
        switch (Id)
        {
            case 0x26: w.Write((byte)Len); Int(w, Convert.ToInt64(v, inv), Len); return;
            case 0x68: w.Write((byte)1); w.Write((byte)(Convert.ToBoolean(v, inv) ? 1 : 0)); return;
            case 0x6D:
                w.Write((byte)Len);
                if (Len == 4) w.Write(Convert.ToSingle(v, inv)); else w.Write(Convert.ToDouble(v, inv));
                return;
            case 0x6E:
                long m = (long)decimal.Round(Convert.ToDecimal(v, inv) * 10000m);
                w.Write((byte)Len);
                if (Len == 4) w.Write((int)m); else { w.Write((int)(m >> 32)); w.Write((uint)m); }
                return;
            case 0x6A: case 0x6C:
                {
                    var d = decimal.Round(Convert.ToDecimal(v, inv), Scale);
                    int[] bits = decimal.GetBits(d);
                    int e = (bits[3] >> 16) & 0xFF;
                    var mag = ((new BigInteger((uint)bits[2]) << 64) | (new BigInteger((uint)bits[1]) << 32) | (uint)bits[0]) * BigInteger.Pow(10, Scale - e);
                    var bytes = new byte[Len - 1];
                    var raw = mag.ToByteArray(isUnsigned: true);
                    Array.Copy(raw, bytes, Math.Min(raw.Length, bytes.Length));
                    w.Write((byte)Len); w.Write((byte)(d < 0 ? 0 : 1)); w.Write(bytes);
                    return;
                }
            case 0x6F:
                {
                    var dt = AsDate(v);
                    if (Len == 4) { w.Write((byte)4); w.Write((ushort)(dt.Date - new DateTime(1900, 1, 1)).Days); w.Write((ushort)dt.TimeOfDay.TotalMinutes); return; }
                    long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                    int days = (dt.Date - new DateTime(1900, 1, 1)).Days;
                    if (ticks >= 300L * 86400) { ticks = 0; days++; }
                    w.Write((byte)8); w.Write(days); w.Write((uint)ticks);
                    return;
                }
            case 0x24: w.Write((byte)16); w.Write(v is Guid g ? g.ToByteArray() : Guid.Parse(v.ToString()).ToByteArray()); return;
            case 0x28: w.Write((byte)3); Int(w, (AsDate(v).Date - DateTime.MinValue).Days, 3); return;
            case 0x29:
                {
                    var ts = v is TimeSpan t ? t : AsDate(v).TimeOfDay;
                    w.Write((byte)TimeBytes(Scale)); Int(w, ts.Ticks / (long)Math.Pow(10, 7 - Scale), TimeBytes(Scale));
                    return;
                }
            case 0x2A:
                {
                    var dt = AsDate(v);
                    w.Write((byte)(TimeBytes(Scale) + 3));
                    Int(w, dt.TimeOfDay.Ticks / (long)Math.Pow(10, 7 - Scale), TimeBytes(Scale));
                    Int(w, (dt.Date - DateTime.MinValue).Days, 3);
                    return;
                }
        }
        byte[] data = v is byte[] bin ? bin
            : (Unicode ? Encoding.Unicode : Encoding.Latin1).GetBytes(v is bool bo ? (bo ? "1" : "0") : Convert.ToString(v, inv));
        if (!Plp) { w.Write((ushort)data.Length); w.Write(data); return; }
        w.Write((ulong)data.Length);
        if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
        w.Write(0);
    }

    static DateTime AsDate(object v) => v switch
    {
        DateTime d => d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d,
        DateTimeOffset o => o.LocalDateTime,
        DateOnly d => d.ToDateTime(TimeOnly.MinValue),
        _ => DateTime.Parse(v.ToString(), CultureInfo.InvariantCulture),
    };

    /// <summary>The TDS type that carries a column of the given CLR type; rows are looked at for scale and length.</summary>
    public static TypeInfo ForColumn(Type t, List<object[]> rows, int col)
    {
        if (t == typeof(bool)) return new TypeInfo(0x68, 1);
        if (t == typeof(byte)) return new TypeInfo(0x26, 1);
        if (t == typeof(short)) return new TypeInfo(0x26, 2);
        if (t == typeof(int)) return new TypeInfo(0x26, 4);
        if (t == typeof(long)) return new TypeInfo(0x26, 8);
        if (t == typeof(double)) return new TypeInfo(0x6D, 8);
        if (t == typeof(float)) return new TypeInfo(0x6D, 4);
        if (t == typeof(Guid)) return new TypeInfo(0x24, 16);
        if (t == typeof(byte[])) return new TypeInfo(0xA5, 0xFFFF);
        // A DateTimeOffset goes out as datetime2(7) in local time, so its offset is lost; SQL
        // Server sends datetimeoffset with the offset kept.
        if (t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(DateOnly)) return new TypeInfo(0x2A, 0, 0, 7);
        if (t == typeof(decimal))
        {
            int scale = 0;
            foreach (var r in rows) if (r[col] is decimal d) scale = Math.Max(scale, (decimal.GetBits(d)[3] >> 16) & 0xFF);
            return new TypeInfo(0x6C, 17, 38, (byte)scale);
        }
        for (int i = 0; i < rows.Count; i++)
            if (rows[i][col] != null) { rows[i][col] = Text(rows[i][col]); if (((string)rows[i][col]).Length > 4000) return new TypeInfo(0xE7, 0xFFFF); }
        return new TypeInfo(0xE7, 8000);
    }

    static string Text(object v) => v switch
    {
        string s => s,
        TimeSpan ts => ts.ToString("c", CultureInfo.InvariantCulture),
        System.Collections.IEnumerable e => string.Join(",", e.Cast<object>()),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture),
    };
}

/// <summary>An error to send back as an ERROR token, with the SQL Server error number the client sees.</summary>
sealed class TdsError : Exception
{
    public int Number;
    public TdsError(string message, int number) : base(message) { Number = number; }
}

/// <summary>Builds a reply's token stream, then sends it split into packets.</summary>
sealed class Reply
{
    public readonly MemoryStream Buffer = new();
    public readonly BinaryWriter W;
    public Reply() { W = new BinaryWriter(Buffer, Encoding.Unicode); }

    public void BVarChar(string s) { W.Write((byte)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }
    public void UsVarChar(string s) { W.Write((ushort)s.Length); W.Write(Encoding.Unicode.GetBytes(s)); }

    public void Done(byte token, ushort status, ushort curCmd, long count)
    {
        W.Write(token); W.Write(status); W.Write(curCmd); W.Write(count);
    }

    public void Error(int number, string message)
    {
        var body = new Reply();
        body.W.Write(number); body.W.Write((byte)1); body.W.Write((byte)16);
        body.UsVarChar(message.Length > 4000 ? message[..4000] : message);
        body.BVarChar("velbevo"); body.BVarChar(""); body.W.Write(1);
        W.Write((byte)0xAA); W.Write((ushort)body.Buffer.Length); W.Write(body.Buffer.ToArray());
    }

    public void EnvChange(byte type, byte[] newValue, byte[] oldValue)
    {
        W.Write((byte)0xE3); W.Write((ushort)(3 + newValue.Length + oldValue.Length));
        W.Write(type); W.Write((byte)newValue.Length); W.Write(newValue); W.Write((byte)oldValue.Length); W.Write(oldValue);
    }

    public void EnvChange(byte type, string newValue, string oldValue)
    {
        var body = new Reply();
        body.W.Write(type); body.BVarChar(newValue); body.BVarChar(oldValue);
        W.Write((byte)0xE3); W.Write((ushort)body.Buffer.Length); W.Write(body.Buffer.ToArray());
    }

    public void Columns(IList<(string Name, TypeInfo Type)> cols)
    {
        W.Write((byte)0x81); W.Write((ushort)cols.Count);
        foreach (var (name, type) in cols) { W.Write(0); W.Write((ushort)0x0009); type.Write(W); BVarChar(name); }
    }

    public void Row(IList<(string Name, TypeInfo Type)> cols, object[] values)
    {
        W.Write((byte)0xD1);
        for (int i = 0; i < cols.Count; i++) cols[i].Type.WriteValue(W, values[i]);
    }

    public void ReturnValue(int ordinal, string name, TypeInfo type, object value)
    {
        W.Write((byte)0xAC); W.Write((ushort)ordinal); BVarChar(name); W.Write((byte)1); W.Write(0); W.Write((ushort)1);
        type.Write(W); type.WriteValue(W, value);
    }

    public void Send(NetworkStream s, int packetSize, byte type = 0x04)
    {
        var data = Buffer.ToArray();
        int chunk = packetSize - 8, id = 1, at = 0;
        do
        {
            int n = Math.Min(chunk, data.Length - at);
            bool last = at + n >= data.Length;
            // The SPID bytes are always 0, whereas SQL Server puts the session's id there.
            var head = new byte[] { type, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, (byte)id++, 0 };
            s.Write(head); s.Write(data, at, n);
            at += n;
        } while (at < data.Length);
    }
}
