// Stand-in for Microsoft SQL Server, used only to run this project locally.
// The TDS 7.4 side: PRELOGIN (no encryption), LOGIN7, SQL batch, RPC sp_executesql, ATTENTION,
// transaction manager requests; answers with COLMETADATA/ROW/DONE/ERROR/ENVCHANGE tokens.
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;

namespace SqlServerStandIn;

/// <summary>Token stream being built for one response.</summary>
sealed class Tw
{
    public readonly MemoryStream M = new();
    public void B(byte b) => M.WriteByte(b);
    public void Bytes(ReadOnlySpan<byte> b) => M.Write(b);
    public void U16(int v) { Span<byte> s = stackalloc byte[2]; BinaryPrimitives.WriteUInt16LittleEndian(s, (ushort)v); M.Write(s); }
    public void I32(int v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteInt32LittleEndian(s, v); M.Write(s); }
    public void U32(uint v) { Span<byte> s = stackalloc byte[4]; BinaryPrimitives.WriteUInt32LittleEndian(s, v); M.Write(s); }
    public void I64(long v) { Span<byte> s = stackalloc byte[8]; BinaryPrimitives.WriteInt64LittleEndian(s, v); M.Write(s); }
    public void Ucs(string s) => M.Write(Encoding.Unicode.GetBytes(s));
    public void BVar(string s) { B((byte)s.Length); Ucs(s); }
    public void USVar(string s) { U16(s.Length); Ucs(s); }
    public long Pos => M.Position;
}

/// <summary>Reads a request payload.</summary>
sealed class Rd
{
    readonly byte[] d; public int P;
    public Rd(byte[] data, int pos = 0) { d = data; P = pos; }
    public bool More => P < d.Length;
    public byte B() => d[P++];
    public byte Peek() => d[P];
    public ushort U16() { var v = BinaryPrimitives.ReadUInt16LittleEndian(d.AsSpan(P)); P += 2; return v; }
    public int I32() { var v = BinaryPrimitives.ReadInt32LittleEndian(d.AsSpan(P)); P += 4; return v; }
    public uint U32() { var v = BinaryPrimitives.ReadUInt32LittleEndian(d.AsSpan(P)); P += 4; return v; }
    public long I64() { var v = BinaryPrimitives.ReadInt64LittleEndian(d.AsSpan(P)); P += 8; return v; }
    public byte[] Take(int n) { var r = d.AsSpan(P, n).ToArray(); P += n; return r; }
    public string Ucs(int chars) { var s = Encoding.Unicode.GetString(d, P, chars * 2); P += chars * 2; return s; }
    public string BVar() => Ucs(B());
}

/// <summary>The SQL Server type a result column is sent as.</summary>
sealed class SqlType
{
    public byte Code; public int Size; public byte Prec, Scale; public bool Plp; public string Name;
    static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };   // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime Base1900 = new(1900, 1, 1);
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static SqlType Int(int n) => new() { Code = 0x26, Size = n, Name = n switch { 1 => "tinyint", 2 => "smallint", 4 => "int", _ => "bigint" } };
    static SqlType NVar(int chars) => new() { Code = 0xE7, Size = Math.Max(1, chars), Plp = chars > 4000, Name = "nvarchar" };
    static SqlType Dec(int p, int s) => new() { Code = 0x6A, Prec = (byte)Math.Clamp(p, 1, 38), Scale = (byte)Math.Clamp(s, 0, p), Size = p <= 9 ? 5 : p <= 19 ? 9 : p <= 28 ? 13 : 17, Name = "decimal" };

    /// <summary>From the type the schema declares.</summary>
    public static SqlType FromDecl(string decl)
    {
        var d = decl.Trim().ToLowerInvariant(); int p = d.IndexOf('(');
        string bt = (p < 0 ? d : d[..p]).Trim(); string[] a = p < 0 ? Array.Empty<string>() : d[(p + 1)..].TrimEnd(')').Split(',');
        bool max = d.EndsWith(" max") || d.Contains("(max"); if (bt.EndsWith(" max")) bt = bt[..^4].Trim();
        int A(int i, int def) => a.Length > i && int.TryParse(a[i].Trim(), out var v) ? v : def;
        return bt switch
        {
            "int" or "integer" => Int(4), "bigint" => Int(8), "smallint" => Int(2), "tinyint" => Int(1),
            "bit" or "boolean" => new SqlType { Code = 0x68, Size = 1, Name = "bit" },
            "float" or "double" or "double precision" => new SqlType { Code = 0x6D, Size = A(0, 53) <= 24 ? 4 : 8, Name = "float" },
            "real" => new SqlType { Code = 0x6D, Size = 4, Name = "real" },
            "decimal" or "numeric" or "dec" => Dec(A(0, 18), A(1, 0)),
            "money" => new SqlType { Code = 0x6E, Size = 8, Name = "money" }, "smallmoney" => Dec(10, 4),
            "datetime" or "smalldatetime" => new SqlType { Code = 0x6F, Size = 8, Name = "datetime" },
            "date" => new SqlType { Code = 0x28, Name = "date" },
            "datetime2" or "datetimeoffset" => new SqlType { Code = 0x2A, Scale = 7, Name = "datetime2" },
            "time" => new SqlType { Code = 0x29, Scale = 7, Name = "time" },
            "uniqueidentifier" => new SqlType { Code = 0x24, Size = 16, Name = "uniqueidentifier" },
            "binary" or "varbinary" or "image" or "timestamp" or "rowversion" or "blob" =>
                new SqlType { Code = 0xA5, Size = 8000, Plp = max || bt == "image" || bt == "blob", Name = "varbinary" },
            "text" or "ntext" or "xml" => NVar(int.MaxValue),
            "char" or "varchar" or "nchar" or "nvarchar" or "character" or "sysname" => max ? NVar(int.MaxValue) : NVar(bt == "sysname" ? 128 : A(0, 4000)),
            _ => NVar(4000)
        };
    }

    /// <summary>For an expression column: from the values SQLite produced.</summary>
    public static SqlType FromValues(List<object[]> rows, int c, string hint)
    {
        if (hint == "numeric") return Dec(38, 0);
        bool s = false, f = false, l = false, b = false; int len = 1; bool big = hint == "bigint";
        foreach (var r in rows)
            switch (r[c])
            {
                case string x: s = true; len = Math.Max(len, x.Length); break;
                case double: f = true; break;
                case long v: l = true; if (v > int.MaxValue || v < int.MinValue) big = true; break;
                case byte[]: b = true; break;
            }
        if (s) return NVar(Math.Max(len, 4000));
        if (b) return new SqlType { Code = 0xA5, Size = 8000, Plp = true, Name = "varbinary" };
        if (f) return new SqlType { Code = 0x6D, Size = 8, Name = "float" };
        if (l || hint is "int" or "bigint") return Int(big ? 8 : 4);
        return NVar(1);
    }

    /// <summary>Widens string columns whose values are longer than declared (SQLite does not enforce lengths).</summary>
    public void Fit(List<object[]> rows, int c)
    {
        if (Code != 0xE7 || Plp) return;
        foreach (var r in rows) if (r[c] != null) { int n = Text(r[c]).Length; if (n > Size) Size = n; }
        if (Size > 4000) Plp = true;
    }

    public void WriteInfo(Tw w)
    {
        w.B(Code);
        switch (Code)
        {
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24: w.B((byte)Size); break;
            case 0x6A: w.B((byte)Size); w.B(Prec); w.B(Scale); break;
            case 0x28: break;
            case 0x29: case 0x2A: w.B(Scale); break;
            case 0xE7: w.U16(Plp ? 0xFFFF : Size * 2); w.Bytes(Collation); break;
            case 0xA5: w.U16(Plp ? 0xFFFF : Size); break;
        }
    }

    static string Text(object v) => v switch
    {
        string s => s, double d => d.ToString("R", Inv), byte[] b => Convert.ToHexString(b), _ => Convert.ToString(v, Inv)
    };
    static Exception Conv(object v, string to) => new TsqlException($"Conversion failed when converting the value '{Text(v)}' to data type {to}.");

    long ToLong(object v)
    {
        switch (v)
        {
            case long l: return l;
            case double d: return (long)Math.Truncate(d);
            case string s:
                s = s.Trim(); if (s == "") return 0;
                if (long.TryParse(s, NumberStyles.AllowLeadingSign, Inv, out var r)) return r;
                if (Name == "bit" && bool.TryParse(s, out var bo)) return bo ? 1 : 0;
                if (double.TryParse(s, NumberStyles.Float, Inv, out var dd) && dd == Math.Truncate(dd)) return (long)dd;
                throw Conv(v, Name);
            default: throw Conv(v, Name);
        }
    }
    static double ToDouble(object v, string name) => v switch
    {
        long l => l, double d => d,
        string s when double.TryParse(s.Trim(), NumberStyles.Float, Inv, out var r) => r,
        string s when s.Trim() == "" => 0,
        _ => throw Conv(v, name)
    };
    static decimal ToDec(object v, string name) => v switch
    {
        long l => l, double d => (decimal)d,
        string s when decimal.TryParse(s.Trim(), NumberStyles.Float, Inv, out var r) => r,
        string s when s.Trim() == "" => 0,
        _ => throw Conv(v, name)
    };
    static DateTime ToDate(object v) => TsqlFuncs.Date(v) ?? throw new TsqlException($"Conversion failed when converting date and/or time from character string '{Text(v)}'.");

    public void WriteValue(Tw w, object v)
    {
        if (v == null)
        {
            switch (Code)
            {
                case 0xE7: case 0xA5: if (Plp) w.I64(-1); else w.U16(0xFFFF); break;
                default: w.B(0); break;
            }
            return;
        }
        switch (Code)
        {
            case 0x26:
                long l = ToLong(v); w.B((byte)Size);
                if (Size == 1) w.B((byte)l); else if (Size == 2) w.U16((ushort)(short)l); else if (Size == 4) w.I32(checked((int)l)); else w.I64(l);
                break;
            case 0x68: w.B(1); w.B(ToLong(v) != 0 ? (byte)1 : (byte)0); break;
            case 0x6D:
                double d = ToDouble(v, Name); w.B((byte)Size);
                if (Size == 4) { Span<byte> s4 = stackalloc byte[4]; BinaryPrimitives.WriteSingleLittleEndian(s4, (float)d); w.Bytes(s4); }
                else { Span<byte> s8 = stackalloc byte[8]; BinaryPrimitives.WriteDoubleLittleEndian(s8, d); w.Bytes(s8); }
                break;
            case 0x6A:
            {
                decimal m = Math.Round(ToDec(v, Name), Scale, MidpointRounding.AwayFromZero);
                var mag = new BigInteger(decimal.Truncate(Math.Abs(m) * Pow10(Scale)));
                w.B((byte)Size); w.B(m < 0 ? (byte)0 : (byte)1);
                var bytes = mag.ToByteArray(isUnsigned: true, isBigEndian: false);
                var buf = new byte[Size - 1]; bytes.AsSpan(0, Math.Min(bytes.Length, buf.Length)).CopyTo(buf); w.Bytes(buf);
                break;
            }
            case 0x6E:
            {
                long money = (long)Math.Round(ToDec(v, Name) * 10000m, MidpointRounding.AwayFromZero);
                w.B(8); w.I32((int)(money >> 32)); w.U32((uint)money);
                break;
            }
            case 0x6F:
            {
                var dt = ToDate(v); int days = (dt.Date - Base1900).Days;
                long ticks = (long)Math.Round(dt.TimeOfDay.Ticks / (TimeSpan.TicksPerSecond / 300.0));
                if (ticks >= 300L * 86400) { days++; ticks = 0; }
                w.B(8); w.I32(days); w.U32((uint)ticks);
                break;
            }
            case 0x28: { var dt = ToDate(v); w.B(3); Day3(w, dt); break; }
            case 0x29: { var dt = ToDate(v); w.B(5); Time5(w, dt); break; }
            case 0x2A: { var dt = ToDate(v); w.B(8); Time5(w, dt); Day3(w, dt); break; }
            case 0x24:
            {
                var g = v is byte[] gb && gb.Length == 16 ? new Guid(gb) : Guid.TryParse(Text(v), out var gg) ? gg : throw Conv(v, "uniqueidentifier");
                w.B(16); w.Bytes(g.ToByteArray()); break;
            }
            case 0xE7:
            {
                var bytes = Encoding.Unicode.GetBytes(Text(v));
                if (Plp) Plps(w, bytes); else { w.U16(bytes.Length); w.Bytes(bytes); }
                break;
            }
            case 0xA5:
            {
                var bytes = v as byte[] ?? Encoding.UTF8.GetBytes(Text(v));
                if (Plp) Plps(w, bytes); else { w.U16(bytes.Length); w.Bytes(bytes); }
                break;
            }
        }
    }
    static decimal Pow10(int n) { decimal r = 1; for (int i = 0; i < n; i++) r *= 10; return r; }
    static void Day3(Tw w, DateTime dt) { int days = (dt.Date - DateTime.MinValue).Days; w.B((byte)days); w.B((byte)(days >> 8)); w.B((byte)(days >> 16)); }
    static void Time5(Tw w, DateTime dt) { long t = dt.TimeOfDay.Ticks; for (int i = 0; i < 5; i++) w.B((byte)(t >> (8 * i))); }
    static void Plps(Tw w, byte[] b)
    {
        w.I64(b.Length);
        for (int o = 0; o < b.Length; o += 8000) { int n = Math.Min(8000, b.Length - o); w.I32(n); w.Bytes(b.AsSpan(o, n)); }
        w.I32(0);
    }

    // ------------------------------------------------------------ request values
    static readonly Encoding Latin1 = Encoding.Latin1;

    /// <summary>One TYPE_INFO + value of an RPC parameter, as a .NET value (null for NULL).</summary>
    public static object ReadParam(Rd r)
    {
        byte type = r.B();
        switch (type)
        {
            case 0x1F: return null;
            case 0x30: return (long)r.B();
            case 0x34: return (long)(short)r.U16();
            case 0x38: return (long)r.I32();
            case 0x7F: return r.I64();
            case 0x32: return r.B() != 0;
            case 0x3B: return (double)BitConverter.Int32BitsToSingle(r.I32());
            case 0x3E: return BitConverter.Int64BitsToDouble(r.I64());
            case 0x3D: return DateTime8(r);
            case 0x3A: { int days = r.U16(), mins = r.U16(); return Base1900.AddDays(days).AddMinutes(mins); }
            case 0x3C: { long hi = r.I32(); uint lo = r.U32(); return ((hi << 32) | lo) / 10000m; }
            case 0x7A: return r.I32() / 10000m;
            case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F: case 0x24:
            {
                r.B(); int len = r.B(); if (len == 0) return null;
                switch (type)
                {
                    case 0x26: return len switch { 1 => (long)r.B(), 2 => (long)(short)r.U16(), 4 => (long)r.I32(), _ => r.I64() };
                    case 0x68: return r.B() != 0;
                    case 0x6D: return len == 4 ? BitConverter.Int32BitsToSingle(r.I32()) : BitConverter.Int64BitsToDouble(r.I64());
                    case 0x6E: if (len == 4) return r.I32() / 10000m; { long hi = r.I32(); uint lo = r.U32(); return ((hi << 32) | lo) / 10000m; }
                    case 0x6F: if (len == 4) { int days = r.U16(), mins = r.U16(); return Base1900.AddDays(days).AddMinutes(mins); } return DateTime8(r);
                    default: return new Guid(r.Take(16));
                }
            }
            case 0x6A: case 0x6C:
            {
                r.B(); r.B(); int scale = r.B(); int len = r.B(); if (len == 0) return null;
                bool pos = r.B() == 1; var mag = new BigInteger(r.Take(len - 1), isUnsigned: true);
                decimal dv = (decimal)mag; for (int i = 0; i < scale; i++) dv /= 10;
                return pos ? dv : -dv;
            }
            case 0x28: { int len = r.B(); if (len == 0) return null; return ReadDay3(r); }
            case 0x29: { int scale = r.B(); int len = r.B(); if (len == 0) return null; return new TimeSpan(ReadTime(r, len, scale)); }
            case 0x2A: case 0x2B:
            {
                int scale = r.B(); int len = r.B(); if (len == 0) return null;
                int tl = len - 3 - (type == 0x2B ? 2 : 0); long t = ReadTime(r, tl, scale); var day = ReadDay3(r);
                // A datetimeoffset parameter becomes the clock time at its own offset, with the
                // offset dropped; SQL Server keeps the offset with the value.
                if (type == 0x2B) { short off = (short)r.U16(); return new DateTimeOffset(day.AddTicks(t), TimeSpan.Zero).ToOffset(TimeSpan.FromMinutes(off)).DateTime; }
                return day.AddTicks(t);
            }
            case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
            {
                int max = r.U16(); bool chars = type is 0xA7 or 0xAF or 0xE7 or 0xEF; if (chars) r.Take(5);
                byte[] b;
                if (max == 0xFFFF) b = ReadPlp(r);
                else { int len = r.U16(); b = len == 0xFFFF ? null : r.Take(len); }
                if (b == null) return null;
                return !chars ? b : type is 0xE7 or 0xEF ? Encoding.Unicode.GetString(b) : Latin1.GetString(b);
            }
            case 0x23: case 0x63: case 0x22:
            {
                r.I32(); if (type != 0x22) r.Take(5);
                int len = r.I32(); if (len == -1) return null;
                var b = r.Take(len);
                return type == 0x63 ? Encoding.Unicode.GetString(b) : type == 0x23 ? Latin1.GetString(b) : b;
            }
            default: throw new TsqlException($"The SQL Server stand-in does not support parameter type 0x{type:X2}.");
        }
    }
    static DateTime DateTime8(Rd r) { int days = r.I32(); uint ticks = r.U32(); return Base1900.AddDays(days).AddTicks((long)Math.Round(ticks * (TimeSpan.TicksPerSecond / 300.0) / 10000) * 10000); }
    static DateTime ReadDay3(Rd r) { int d = r.B() | r.B() << 8 | r.B() << 16; return DateTime.MinValue.AddDays(d); }
    static long ReadTime(Rd r, int len, int scale) { long t = 0; for (int i = 0; i < len; i++) t |= (long)r.B() << (8 * i); for (int i = scale; i < 7; i++) t *= 10; return t; }
    static byte[] ReadPlp(Rd r)
    {
        ulong total = (ulong)r.I64(); if (total == ulong.MaxValue) return null;
        var ms = new MemoryStream();
        while (true) { int n = r.I32(); if (n == 0) break; ms.Write(r.Take(n)); }
        return ms.ToArray();
    }
}

/// <summary>One client connection.</summary>
sealed class TdsConnection : ISink
{
    readonly TcpClient client; readonly NetworkStream ns; Session sess; int packetSize = 4096;
    Tw w = new(); bool inProc, error; long lastDone = -1; static long tranIds;
    long tranId;

    public TdsConnection(TcpClient c) { client = c; c.NoDelay = true; ns = c.GetStream(); }

    public static void Listen(int port)
    {
        var l = new TcpListener(IPAddress.Loopback, port);
        l.Start(256);
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, databases in {Databases.DataDir}");
        while (true)
        {
            var c = l.AcceptTcpClient();
            new Thread(() => new TdsConnection(c).Run()) { IsBackground = true }.Start();
        }
    }

    // Requests are read by their own thread, so that an ATTENTION arriving while a statement runs interrupts it.
    readonly System.Collections.Concurrent.BlockingCollection<(byte, byte, byte[])> inbox = new();
    volatile bool attn; int attnAnswered;

    void Reader()
    {
        try
        {
            while (true)
            {
                var m = ReadMessage();
                if (m.Item3 == null) break;
                if (m.Item1 == 0x06) { attn = true; try { sess?.Interrupt(); } catch (Exception) { } }
                inbox.Add(m);
            }
        }
        catch (Exception) { }
        finally { inbox.CompleteAdding(); }
    }

    void Run()
    {
        try
        {
            new Thread(Reader) { IsBackground = true }.Start();
            foreach (var (type, status, data) in inbox.GetConsumingEnumerable())
            {
                if (type == 0x06 && attnAnswered > 0) { attnAnswered--; continue; }
                // A reset here only rolls back an open transaction and turns NOCOUNT off. SQL
                // Server's connection reset also restores the other session settings and drops
                // temporary objects.
                if ((status & 0x18) != 0) sess?.Reset();
                switch (type)
                {
                    case 0x12: Prelogin(); break;
                    case 0x10: Login(data); break;
                    case 0x01: Batch(data); break;
                    case 0x03: Rpc(data); break;
                    case 0x0E: Tm(data); break;
                    case 0x06: attn = false; w.B(0xFD); w.U16(0x0020); w.U16(0); w.I64(0); Send(); break;   // ATTENTION while idle: DONE with ATTN
                    default: Console.Error.WriteLine($"stand-in: ignored packet type 0x{type:X2}"); break;
                }
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("stand-in: connection failed: " + e); }
        finally { client.Close(); sess?.Dispose(); }
    }

    (byte, byte, byte[]) ReadMessage()
    {
        var ms = new MemoryStream(); var h = new byte[8]; byte type = 0, status = 0;
        do
        {
            if (!Fill(h, 8)) return (0, 0, null);
            type = h[0]; status = h[1]; int len = (h[2] << 8) | h[3];
            var body = new byte[len - 8]; if (!Fill(body, body.Length)) return (0, 0, null);
            ms.Write(body);
            if (type == 0x06) break;
        } while ((status & 0x01) == 0);
        return (type, status, ms.ToArray());
    }
    bool Fill(byte[] b, int n)
    {
        int o = 0;
        while (o < n) { int k = ns.Read(b, o, n - o); if (k <= 0) return false; o += k; }
        return true;
    }

    void Send(byte packetType = 0x04)
    {
        if (attn)
        {   // cancelled while running: the answer is only DONE with ATTN (the ATTENTION message is then skipped)
            attn = false; attnAnswered++; w = new Tw(); w.B(0xFD); w.U16(0x0020); w.U16(0); w.I64(0);
        }
        var data = w.M.ToArray(); w = new Tw(); lastDone = -1; int max = packetSize - 8; byte id = 1; int o = 0;
        do
        {
            int n = Math.Min(max, data.Length - o); bool last = o + n >= data.Length;
            var p = new byte[n + 8];
            p[0] = packetType; p[1] = (byte)(last ? 1 : 0); p[2] = (byte)((n + 8) >> 8); p[3] = (byte)(n + 8); p[6] = id++;
            Array.Copy(data, o, p, 8, n); ns.Write(p); o += n;
        } while (o < data.Length);
        ns.Flush();
    }

    void Prelogin()
    {
        // VERSION, ENCRYPTION (NOT_SUP), INSTOPT, THREADID, MARS, terminator
        var opts = new (byte tok, byte[] val)[] {
            (0x00, new byte[] { 16, 0, 0x07, 0xD0, 0, 0 }), (0x01, new byte[] { 0x02 }), (0x02, new byte[] { 0 }),
            (0x03, new byte[] { 0, 0, 0, 0 }), (0x04, new byte[] { 0 }) };
        // The client's PRELOGIN options are not read. Every client gets this same fixed answer,
        // whatever it asked for.
        int off = opts.Length * 5 + 1;
        foreach (var (tok, val) in opts) { w.B(tok); w.B((byte)(off >> 8)); w.B((byte)off); w.B(0); w.B((byte)val.Length); off += val.Length; }
        w.B(0xFF);
        foreach (var (_, val) in opts) w.Bytes(val);
        Send();
    }

    void Login(byte[] d)
    {
        int pkt = BitConverter.ToInt32(d, 8);
        string Field(int at) { int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2); return n == 0 ? "" : Encoding.Unicode.GetString(d, o, n * 2); }
        // The login's user name and password are neither read nor checked, so any login opens a
        // session, whereas SQL Server rejects credentials it cannot verify. An empty database name
        // opens master here, where SQL Server would use the login's default database.
        string db = Field(68); if (db == "") db = "master";
        packetSize = pkt is >= 512 and <= 32767 ? pkt : 4096;
        try { sess = new Session(db); }
        catch (Exception e)
        {
            Error($"Cannot open database \"{db}\" requested by the login. The login failed. ({e.Message})", 4060, 11);
            Send(); return;
        }
        Env(1, db, "master");
        EnvRaw(7, new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }, Array.Empty<byte>());
        Env(2, "us_english", "");
        const string prog = "Microsoft SQL Server";
        w.B(0xAD); w.U16(1 + 4 + 1 + prog.Length * 2 + 4); w.B(1);
        w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 }); w.BVar(prog); w.Bytes(new byte[] { 16, 0, 0x07, 0xD0 });
        Env(4, packetSize.ToString(CultureInfo.InvariantCulture), "4096");
        w.B(0xFD); w.U16(0); w.U16(0); w.I64(0);
        Send();
    }

    static int SkipHeaders(byte[] d) => d.Length >= 4 && BitConverter.ToInt32(d, 0) is var n && n >= 4 && n <= d.Length ? n : 0;

    void Batch(byte[] d)
    {
        int o = SkipHeaders(d);
        string sql = Encoding.Unicode.GetString(d, o, d.Length - o);
        inProc = false; error = false;
        Require(() => sess.Execute(sql, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), this));
        if (lastDone < 0) { w.B(0xFD); w.U16(error ? 0x0002 : 0); w.U16(0); w.I64(0); }
        else if (!error) PatchLastDone();
        Send();
    }

    void Rpc(byte[] d)
    {
        var r = new Rd(d, SkipHeaders(d));
        inProc = true; error = false;
        while (r.More)
        {
            int nl = r.U16(); string proc;
            if (nl == 0xFFFF) { int id = r.U16(); proc = id switch { 10 => "sp_executesql", 11 => "sp_prepare", 12 => "sp_execute", 13 => "sp_prepexec", 15 => "sp_unprepare", _ => "procid " + id }; }
            else proc = r.Ucs(nl);
            r.U16();
            var pars = new List<(string, object)>();
            try
            {
                while (r.More && r.Peek() != 0x80 && r.Peek() != 0xFF && r.Peek() != 0xFE)
                {
                    string name = r.BVar(); r.B();
                    pars.Add((name.ToLowerInvariant(), SqlType.ReadParam(r)));
                }
            }
            catch (TsqlException e) { Error(e.Message); r.P = d.Length; }
            if (r.More) r.B();   // batch separator
            if (error) break;
            string p = proc.ToLowerInvariant(); if (p.StartsWith("sys.")) p = p[4..]; if (p.StartsWith("dbo.")) p = p[4..];
            // Only sp_executesql is run. sp_prepare, sp_execute, sp_prepexec, sp_unprepare and
            // every other procedure fall to the "Could not find stored procedure" error below,
            // which SQL Server would not raise for its own system procedures.
            if (p == "sp_executesql" && pars.Count > 0 && pars[0].Item2 is string stmt)
            {
                var dict = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // The second sp_executesql argument, the parameter declaration list, is skipped
                // unparsed, so declared types are neither checked nor applied; values keep the
                // types they were sent with.
                foreach (var (n, v) in pars.Skip(2)) dict[n] = v;
                Require(() => sess.Execute(stmt, dict, this));
            }
            else if (p == "sp_reset_connection") sess?.Reset();
            else Error($"Could not find stored procedure '{proc}'.", 2812);
            w.B(0x79); w.I32(error ? -6 : 0);   // RETURNSTATUS
            w.B(0xFE); w.U16(error ? 0x0002 : 0); w.U16(0xE0); w.I64(0);   // DONEPROC
            if (error) break;
        }
        Send();
    }

    void Tm(byte[] d)
    {
        var r = new Rd(d, SkipHeaders(d));
        int req = r.U16(); inProc = false; error = false;
        Require(() =>
        {
            switch (req)
            {
                case 5: sess.Begin(); Tran(8); break;
                case 7: sess.Commit(); Tran(9); break;
                // A rollback that names a save point still rolls back the whole transaction here,
                // since save points are not kept; SQL Server would undo only the work after that
                // save point.
                case 8: sess.Rollback(); Tran(10); break;
                case 9: break;   // save point: not kept
                // Only begin, commit, rollback and save requests are taken; the other transaction
                // manager requests, such as the distributed-transaction ones, end in an error.
                default: throw new TsqlException($"Transaction request {req} is not supported by the stand-in.");
            }
        });
        if (!error && (req == 7 || req == 8))
        {
            r.BVar(); if (r.More && (r.B() & 1) != 0) { sess.Begin(); Tran(8); }   // commit/rollback and begin a new one
        }
        if (!error) { w.B(0xFD); w.U16(0); w.U16(0); w.I64(0); }
        Send();
    }

    void Require(Action a)
    {
        if (sess == null) { Error("Not logged in."); return; }
        try { a(); } catch (Exception e) { Error(e.Message); }
    }
    void PatchLastDone()
    {
        var buf = w.M.GetBuffer(); int st = buf[lastDone] | buf[lastDone + 1] << 8; st &= ~0x0001;
        buf[lastDone] = (byte)st; buf[lastDone + 1] = (byte)(st >> 8);
    }

    // ---------------------------------------------------------------- ISink
    public void Result(IList<Column> cols, List<object[]> rows)
    {
        var types = new SqlType[cols.Count];
        for (int i = 0; i < cols.Count; i++)
        {
            types[i] = cols[i].Decl != null ? SqlType.FromDecl(cols[i].Decl) : SqlType.FromValues(rows, i, cols[i].Hint);
            types[i].Fit(rows, i);
        }
        var t = new Tw();   // built aside, so a conversion error leaves no half result
        t.B(0x81); t.U16(cols.Count);
        for (int i = 0; i < cols.Count; i++) { t.U32(0); t.U16(0x0001); types[i].WriteInfo(t); t.BVar(cols[i].Name.Length > 128 ? cols[i].Name[..128] : cols[i].Name); }
        foreach (var row in rows)
        {
            t.B(0xD1);
            for (int i = 0; i < cols.Count; i++) types[i].WriteValue(t, row[i]);
        }
        t.M.Position = 0; t.M.CopyTo(w.M);
    }

    public void Done(string kind, long count)
    {
        int cmd = kind switch { "SELECT" => 0xC1, "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
        w.B(inProc ? (byte)0xFF : (byte)0xFD); lastDone = w.Pos;
        w.U16(0x0001 | (count >= 0 ? 0x0010 : 0)); w.U16(cmd); w.I64(Math.Max(0, count));
    }

    public void Error(string msg) => Error(msg, 50000);
    void Error(string msg, int number, byte cls = 16)
    {
        if (msg.Length > 4000) msg = msg[..4000];
        const string server = "localhost";
        w.B(0xAA); w.U16(4 + 1 + 1 + 2 + msg.Length * 2 + 1 + server.Length * 2 + 1 + 4);
        w.I32(number); w.B(1); w.B(cls); w.USVar(msg); w.BVar(server); w.BVar(""); w.I32(1);
        if (cls > 10) error = true;
        if (inProc) return;
        if (error) { w.B(0xFD); w.U16(0x0002); w.U16(0); w.I64(0); lastDone = w.Pos - 12; }
    }

    public void Env(int type, string nv, string ov)
    {
        w.B(0xE3); w.U16(1 + 1 + nv.Length * 2 + 1 + ov.Length * 2); w.B((byte)type); w.BVar(nv); w.BVar(ov);
    }
    void EnvRaw(int type, byte[] nv, byte[] ov)
    {
        w.B(0xE3); w.U16(1 + 1 + nv.Length + 1 + ov.Length); w.B((byte)type); w.B((byte)nv.Length); w.Bytes(nv); w.B((byte)ov.Length); w.Bytes(ov);
    }
    public void Tran(int type)
    {
        if (type == 8) { tranId = Interlocked.Increment(ref tranIds); EnvRaw(8, BitConverter.GetBytes(tranId), Array.Empty<byte>()); }
        else EnvRaw(type, Array.Empty<byte>(), BitConverter.GetBytes(tranId));
    }
}
