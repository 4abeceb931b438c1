// Stand-in for Microsoft SQL Server: a TDS 7.4 listener on 127.0.0.1 that runs the T-SQL it receives on PostgreSQL.
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;

namespace SqlServerStandIn;

/// <summary>
/// Imitates a SQL Server for the program's clients. It accepts TDS connections on the loopback
/// address and runs the T-SQL they send against PostgreSQL. Main reads the port and the PostgreSQL
/// connection string from the arguments or the environment, then starts one background thread per
/// client, each running its own Session with its own PostgreSQL connection. A Session reads each
/// whole message, dispatches it by packet type, and sends back the Reply built for it. Batches and
/// sp_executesql texts go through Run, which translates them into statements, evaluates IF
/// conditions with a separate SELECT, and calls procedures as PostgreSQL functions of the same
/// name.
/// </summary>
static class Program
{
    public static string Pg;
    public static readonly Dictionary<string, string> SchemaNames = new();
    public static readonly bool Verbose = Environment.GetEnvironmentVariable("VELBEVO_SQL_LOG") == "1";

    static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 14330;
        Pg = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("VELBEVO_PG") ?? "Host=127.0.0.1;Port=15432;Username=postgres;Database=velbevo";
        // Column names PostgreSQL folds to lower case get their spelling back from the schema files (third argument).
        if (args.Length > 2 && Directory.Exists(args[2]))
            foreach (var file in Directory.GetFiles(args[2], "*.sql").Order())
                foreach (Match m in Regex.Matches(Regex.Replace(File.ReadAllText(file), @"--[^\n]*|'[^']*'", " "), @"\b[A-Za-z_][A-Za-z0-9_]*\b"))
                {
                    var key = m.Value.ToLowerInvariant();
                    // Unlike SQL Server, which keeps each column's declared spelling per table,
                    // this keeps one spelling per lower-cased word across all schema files. The
                    // first spelling seen wins, and it is replaced only while it is still all
                    // lower case and a later one is not. For example, "userid", then "UserId",
                    // then "USERID" leaves "UserId".
                    if (!SchemaNames.TryGetValue(key, out var had) || (had == key && m.Value != key)) SchemaNames[key] = m.Value;
                }
        var listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        Console.WriteLine($"SQL Server stand-in listening on 127.0.0.1:{port}, PostgreSQL: {Pg}");
        while (true)
        {
            var client = listener.AcceptTcpClient();
            new Thread(() => new Session(client).Run()) { IsBackground = true }.Start();
        }
    }
}

/// <summary>One client connection and its PostgreSQL connection.</summary>
sealed class Session
{
    static readonly byte[] PreLoginReply = Convert.FromHexString("00001A0006" + "0100200001" + "0200210001" + "0300220000" + "0400220001" + "FF" + "0D000FA10000" + "02" + "00" + "00");
    readonly TcpClient client;
    readonly NetworkStream net;
    NpgsqlConnection db;
    int packetSize = 4096;
    long txId, rowCount;
    object identity;
    readonly Dictionary<string, string> cache = new(); // identity columns by table, empty-string values by table.column

    public Session(TcpClient c) { client = c; net = c.GetStream(); }

    public void Run()
    {
        try
        {
            while (Read() is (byte, byte[]) message)
            {
                var (type, data) = message;
                var reply = new Reply();
                switch (type)
                {
                    case 0x12: reply.W.Write(PreLoginReply); break;
                    case 0x10: Login(data, reply); break;
                    case 0x06: reply.Done(0xFD, 0x20, 0, 0); break;
                    case 0x01: Batch(data, reply); break;
                    case 0x03: Rpc(data, reply); break;
                    case 0x0E: Transaction(data, reply); break;
                    default: reply.Error(4002, $"Unsupported TDS packet type 0x{type:X2}."); reply.Done(0xFD, 2, 0, 0); break;
                }
                reply.Send(net, packetSize);
            }
        }
        catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        catch (Exception e) { Console.WriteLine("Connection failed: " + e); }
        finally { db?.Dispose(); client.Dispose(); }
    }

    (byte, byte[])? Read()
    {
        var all = new MemoryStream();
        var head = new byte[8];
        byte type = 0;
        for (bool first = true; ; first = false)
        {
            if (!Fill(head)) return null;
            if (first) type = head[0];
            var body = new byte[((head[2] << 8) | head[3]) - 8];
            if (!Fill(body)) return null;
            all.Write(body);
            if ((head[1] & 1) != 0) return (type, all.ToArray());
        }
    }

    bool Fill(byte[] buf)
    {
        for (int at = 0, n; at < buf.Length; at += n)
            if ((n = net.Read(buf, at, buf.Length - at)) == 0) return false;
        return true;
    }

    void Login(byte[] data, Reply r)
    {
        // Unlike SQL Server, the login's credentials are never checked. Every client gets a
        // connection opened from the one PostgreSQL connection string, and only the requested
        // packet size is read from the login, clamped to 512–32767.
        packetSize = Math.Clamp(BitConverter.ToInt32(data, 8), 512, 32767);
        try { db = new NpgsqlConnection(Program.Pg); db.Open(); }
        catch (Exception e) { r.Error(18456, "Login failed: " + e.Message); r.Done(0xFD, 2, 0, 0); return; }
        var name = Encoding.Unicode.GetBytes("Microsoft SQL Server");
        r.W.Write((byte)0xAD); r.W.Write((ushort)(10 + name.Length)); r.W.Write((byte)1);
        r.W.Write(new byte[] { 0x74, 0, 0, 4 }); r.W.Write((byte)(name.Length / 2)); r.W.Write(name);
        r.W.Write(new byte[] { 0x0D, 0, 0x0F, 0xA1 });
        r.EnvChange(7, TypeInfo.Collation, Array.Empty<byte>());
        r.EnvChange(4, packetSize.ToString(), "4096");
        r.Done(0xFD, 0, 0, 0);
    }

    static int SkipHeaders(byte[] data) => BitConverter.ToInt32(data, 0);

    void Batch(byte[] data, Reply r)
    {
        int at = SkipHeaders(data);
        var sql = Encoding.Unicode.GetString(data, at, data.Length - at);
        bool ok = Run(sql, new List<Param>(), r, false);
        r.Done(0xFD, (ushort)(ok ? 0 : 2), 0, 0);
    }

    sealed class Param
    {
        public string Name; public byte Status; public TypeInfo Type; public object Value; public int Ordinal;
        public bool Output => (Status & 1) != 0;
    }

    void Rpc(byte[] data, Reply r)
    {
        int p = SkipHeaders(data);
        int nameLen = BitConverter.ToUInt16(data, p); p += 2;
        string proc = null; int procId = 0;
        if (nameLen == 0xFFFF) { procId = BitConverter.ToUInt16(data, p); p += 2; }
        else { proc = Encoding.Unicode.GetString(data, p, nameLen * 2); p += nameLen * 2; }
        p += 2; // option flags
        var ps = new List<Param>();
        bool ok = true;
        try
        {
            while (p < data.Length && data[p] != 0x80 && data[p] != 0xFF)
            {
                var prm = new Param { Ordinal = ps.Count };
                int n = data[p++];
                prm.Name = Encoding.Unicode.GetString(data, p, n * 2).Trim(); p += n * 2;
                prm.Status = data[p++];
                prm.Type = TypeInfo.Read(data, ref p);
                prm.Value = prm.Type.ReadValue(data, ref p);
                ps.Add(prm);
            }
            // Of the system procedures, only sp_executesql is accepted, whether given by id or by
            // name. Any other id fails with error 2812, whereas SQL Server provides such
            // procedures.
            if (procId == 10 || (proc != null && TSql.ProcName(proc).Equals("sp_executesql", StringComparison.OrdinalIgnoreCase)))
            {
                ok = Run((string)ps[0].Value, ps, r, true);
                if (ok) { r.W.Write((byte)0x79); r.W.Write(0); }
            }
            else if (proc != null)
            {
                var args = ps.Where(x => (x.Status & 2) == 0)
                    .Select(x => (new ProcArg(x.Name == "" ? null : x.Name, Arg(x), x.Output), x)).ToList();
                ok = Call(TSql.ProcName(proc), args, ps, r);
            }
            else throw new TdsError($"The stand-in does not support system procedure id {procId}.", 2812);
        }
        catch (Exception e) { ok = false; Fail(e, r, proc ?? "sp " + procId); }
        r.Done(0xFE, (ushort)(ok ? 0 : 2), 0, 0);
    }

    void Transaction(byte[] data, Reply r)
    {
        int p = SkipHeaders(data);
        int kind = BitConverter.ToUInt16(data, p);
        try
        {
            var old = BitConverter.GetBytes(txId);
            switch (kind)
            {
                case 5:
                    string[] levels = { "", " ISOLATION LEVEL READ UNCOMMITTED", " ISOLATION LEVEL READ COMMITTED", " ISOLATION LEVEL REPEATABLE READ", " ISOLATION LEVEL SERIALIZABLE", " ISOLATION LEVEL REPEATABLE READ" };
                    Command("BEGIN" + levels[Math.Min((int)data[p + 2], 5)]);
                    r.EnvChange(8, BitConverter.GetBytes(++txId), Array.Empty<byte>());
                    break;
                case 7: Command("COMMIT"); r.EnvChange(9, Array.Empty<byte>(), old); break;
                case 8: Command("ROLLBACK"); r.EnvChange(10, Array.Empty<byte>(), old); break;
                default: throw new TdsError($"The stand-in does not support transaction request {kind}.", 8509);
            }
            r.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e) { Fail(e, r, "transaction"); r.Done(0xFD, 2, 0, 0); }
    }

    void Command(string sql) { using var c = new NpgsqlCommand(sql, db); c.ExecuteNonQuery(); }

    /// <summary>Runs a T-SQL text with sp_executesql's arguments (ps from the third on); false after an error (already written to the reply).</summary>
    bool Run(string sql, List<Param> ps, Reply r, bool inProc)
    {
        var names = new Dictionary<string, string>();
        var values = new Dictionary<string, Param>(StringComparer.OrdinalIgnoreCase);
        foreach (var prm in ps.Skip(2)) values[prm.Name] = prm;
        string current = sql;
        try
        {
            var stmts = TSql.Translate(sql, name => values.TryGetValue(name, out var v) ? Arg(v)
                : throw new TdsError($"Must declare the scalar variable \"{name}\".", 137), name => values.TryGetValue(name, out var v) && v.Value is "", names);
            for (int i = 0; i < stmts.Count; i++)
            {
                var st = stmts[i];
                current = st.Sql ?? st.Condition ?? "EXEC " + st.Proc;
                if (st.Condition != null)
                {
                    using var c = Cmd($"SELECT CASE WHEN {st.Condition} THEN 1 ELSE 0 END", ps);
                    stmts.InsertRange(i + 1, (int)c.ExecuteScalar() == 1 ? st.Then : st.Else);
                    continue;
                }
                if (st.Proc != null)
                {
                    if (!Call(st.Proc, st.Args.Select(a => (a, (Param)null)).ToList(), ps, r)) return false;
                    continue;
                }
                Statement(st, names, ps, r, inProc);
            }
            return true;
        }
        catch (Exception e) { Fail(e, r, sql + "\n  => " + current); return false; }
    }

    void Statement(Stmt st, Dictionary<string, string> names, List<Param> ps, Reply r, bool inProc)
    {
        var sql = st.Sql.Replace(TSql.RowCount, rowCount.ToString(CultureInfo.InvariantCulture))
            .Replace(TSql.Identity, identity == null ? "NULL" : Convert.ToString(identity, CultureInfo.InvariantCulture));
        var idCol = st.Verb == "INSERT" && !Regex.IsMatch(sql, @"\bRETURNING\b", RegexOptions.IgnoreCase) ? IdentityColumn(st.Table) : null;
        sql = Regex.Replace(sql, TSql.Empty + "([^" + TSql.Empty + "]*)" + TSql.Empty, m => EmptyFor(st.Table, m.Groups[1].Value));
        if (idCol != null) sql += " RETURNING " + idCol;
        byte done = (byte)(inProc ? 0xFF : 0xFD);
        using var cmd = Cmd(sql, ps);
        using var rd = cmd.ExecuteReader();
        if (idCol != null)
        {
            long n = 0;
            while (rd.Read()) { n++; identity = rd.IsDBNull(0) ? null : rd.GetValue(0); }
            r.Done(done, 0x11, 0xC3, rowCount = n);
        }
        else if (rd.FieldCount > 0) r.Done(done, 0x11, 0xC1, rowCount = Rows(rd, names, r));
        else
        {
            rowCount = Math.Max(rd.RecordsAffected, 0);
            ushort cur = st.Verb switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
            r.Done(done, (ushort)(cur != 0 ? 0x11 : 0x01), cur, cur != 0 ? rowCount : 0);
        }
    }

    /// <summary>Writes a result set: column names with their spelling restored, TDS types that fit the values.</summary>
    static long Rows(NpgsqlDataReader rd, Dictionary<string, string> names, Reply r)
    {
        var rows = new List<object[]>();
        while (rd.Read())
        {
            var row = new object[rd.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = rd.IsDBNull(i) ? null : rd.GetValue(i);
            rows.Add(row);
        }
        var cols = new List<(string, TypeInfo)>();
        for (int i = 0; i < rd.FieldCount; i++)
        {
            var name = rd.GetName(i);
            name = name == "?column?" ? "" : names.GetValueOrDefault(name) ?? Program.SchemaNames.GetValueOrDefault(name) ?? name;
            cols.Add((name, TypeInfo.ForColumn(rd.GetFieldType(i), rows, i)));
        }
        r.Columns(cols);
        foreach (var row in rows) r.Row(cols, row);
        return rows.Count;
    }

    string IdentityColumn(string table)
    {
        if (table == null) return null;
        if (cache.TryGetValue(table, out var col)) return col;
        using var c = new NpgsqlCommand(@"SELECT quote_ident(a.attname) FROM pg_attribute a
            LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum
            WHERE a.attrelid = to_regclass(@t) AND a.attnum > 0 AND NOT a.attisdropped
              AND (a.attidentity <> '' OR pg_get_expr(d.adbin, d.adrelid) LIKE 'nextval(%') ORDER BY a.attnum LIMIT 1", db);
        c.Parameters.AddWithValue("t", table);
        return cache[table] = c.ExecuteScalar() as string;
    }

    /// <summary>What '' becomes when SQL Server stores it into the column.</summary>
    string EmptyFor(string table, string column)
    {
        if (cache.TryGetValue(table + "." + column, out var v)) return v;
        using var c = new NpgsqlCommand("SELECT format_type(atttypid, NULL) FROM pg_attribute WHERE attrelid = to_regclass(@t) AND attname = @c", db);
        c.Parameters.AddWithValue("t", table);
        c.Parameters.AddWithValue("c", column);
        v = c.ExecuteScalar() switch
        {
            "integer" or "smallint" or "bigint" => "0",
            "boolean" => "false",
            "timestamp without time zone" or "date" => "'1900-01-01'",
            _ => "''",
        };
        return cache[table + "." + column] = v;
    }

    sealed record ProcInfo(string Name, bool RetSet, string RetType, string[] ArgNames, string[] Modes, string[] Types);

    ProcInfo FindProc(string name)
    {
        using var c = new NpgsqlCommand(@"SELECT quote_ident(p.proname), p.proretset, format_type(p.prorettype, NULL),
              coalesce(p.proargnames, '{}'), coalesce(p.proargmodes::text[], '{}'),
              ARRAY(SELECT format_type(t, NULL) FROM unnest(coalesce(p.proallargtypes, p.proargtypes::oid[])) WITH ORDINALITY u(t, k) ORDER BY k)
            FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace
            WHERE lower(p.proname) = lower(@n) AND s.nspname NOT IN ('pg_catalog', 'information_schema') ORDER BY p.oid LIMIT 1", db);
        c.Parameters.AddWithValue("n", name);
        using var rd = c.ExecuteReader();
        if (!rd.Read()) throw new TdsError($"Could not find stored procedure '{name}'.", 2812);
        var types = (string[])rd.GetValue(5);
        var modes = (string[])rd.GetValue(4);
        var argNames = (string[])rd.GetValue(3);
        if (modes.Length == 0) modes = types.Select(_ => "i").ToArray();
        if (argNames.Length == 0) argNames = types.Select(_ => "").ToArray();
        return new ProcInfo(rd.GetString(0), rd.GetBoolean(1), rd.GetString(2), argNames, modes, types);
    }

    /// <summary>Calls a procedure (a PostgreSQL function of the same name) with named arguments.</summary>
    bool Call(string name, List<(ProcArg Arg, Param Rpc)> args, List<Param> ps, Reply r)
    {
        try
        {
            var p = FindProc(name);
            var inputs = Enumerable.Range(0, p.Types.Length).Where(k => p.Modes[k] is "i" or "b" or "v").ToList();
            var positional = new List<string>();
            var named = new List<string>();
            foreach (var (a, _) in args)
            {
                if (a.Name == null)
                {
                    if (positional.Count < inputs.Count) positional.Add($"CAST({a.Sql} AS {p.Types[inputs[positional.Count]]})");
                    continue;
                }
                var bare = a.Name.TrimStart('@');
                int k = Array.FindIndex(p.ArgNames, x => x.Equals(bare, StringComparison.OrdinalIgnoreCase));
                if (k >= 0 && p.Modes[k] == "o") continue;
                named.Add(k >= 0 ? $"\"{p.ArgNames[k]}\" => CAST({a.Sql} AS {p.Types[k]})" : $"{bare} => {a.Sql}");
            }
            int status = 0;
            var outputs = new List<(Param, object)>();
            using (var cmd = Cmd($"SELECT * FROM {p.Name}({string.Join(", ", positional.Concat(named))})", ps))
            using (var rd = cmd.ExecuteReader())
            {
                bool outs = !p.RetSet && p.Modes.Any(m => m is "o" or "b");
                if (outs && rd.Read())
                    foreach (var (a, rpc) in args)
                    {
                        if (rpc == null || !rpc.Output) continue;
                        for (int i = 0; i < rd.FieldCount; i++)
                            if (rd.GetName(i).Equals(rpc.Name.TrimStart('@'), StringComparison.OrdinalIgnoreCase))
                                outputs.Add((rpc, rd.IsDBNull(i) ? null : rd.GetValue(i)));
                    }
                else if (!outs && !p.RetSet && p.RetType == "void") { }
                else if (!outs && !p.RetSet && p.RetType is "integer" or "smallint" or "bigint")
                    status = rd.Read() && !rd.IsDBNull(0) ? Convert.ToInt32(rd.GetValue(0)) : 0;
                else if (!outs) r.Done(0xFF, 0x11, 0xC1, rowCount = Rows(rd, new Dictionary<string, string>(), r));
            }
            r.W.Write((byte)0x79); r.W.Write(status);
            foreach (var (rpc, value) in outputs) r.ReturnValue(rpc.Ordinal, rpc.Name, rpc.Type, value);
            return true;
        }
        catch (Exception e) { Fail(e, r, "EXEC " + name); return false; }
    }

    static string Arg(Param p) => TSql.Arg + p.Ordinal + TSql.Arg;

    /// <summary>
    /// A command for translated SQL: each argument marker becomes $1, $2, ... with the client's value attached. A typed value
    /// keeps one placeholder for all its uses; an untyped one gets its own at each use, so each use infers its type as a literal did.
    /// </summary>
    NpgsqlCommand Cmd(string sql, List<Param> ps)
    {
        var cmd = new NpgsqlCommand { Connection = db };
        var typed = new Dictionary<int, int>();
        cmd.CommandText = Regex.Replace(sql, TSql.Arg + @"(\d+)" + TSql.Arg, m =>
        {
            int k = int.Parse(m.Groups[1].Value);
            if (typed.TryGetValue(k, out int n)) return "$" + n;
            cmd.Parameters.Add(Value(ps[k]));
            if (ps[k].Value is not (null or string or bool)) typed[k] = cmd.Parameters.Count;
            return "$" + cmd.Parameters.Count;
        });
        if (Program.Verbose) Console.WriteLine("SQL: " + cmd.CommandText);
        return cmd;
    }

    /// <summary>A client value as a parameter: text untyped (so it fits any column, as SQL Server converts), dates and numbers typed.</summary>
    static NpgsqlParameter Value(Param p) => p.Value switch
    {
        null => new() { Value = DBNull.Value, NpgsqlDbType = NpgsqlDbType.Unknown },
        string s => new() { Value = s, NpgsqlDbType = NpgsqlDbType.Unknown },
        bool b => new() { Value = b ? "1" : "0", NpgsqlDbType = NpgsqlDbType.Unknown },
        DateTime d => new() { Value = d, NpgsqlDbType = p.Type.Id == 0x28 ? NpgsqlDbType.Date : NpgsqlDbType.Timestamp },
        TimeSpan t => new() { Value = t, NpgsqlDbType = NpgsqlDbType.Time },
        float f => new() { Value = double.Parse(f.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture) },
        var v => new() { Value = v }, // long, int, short, decimal, double, Guid, byte[]: typed from the CLR type
    };

    void Fail(Exception e, Reply r, string context)
    {
        // Only ten PostgreSQL SQLSTATE codes map to SQL Server error numbers. Every other
        // PostgreSQL or runtime failure reports 50000, where SQL Server would give the number of
        // its own specific error.
        int number = e switch
        {
            TdsError te => te.Number,
            PostgresException pe => pe.SqlState switch
            {
                "23505" => 2627, "23503" => 547, "23502" => 515, "22001" => 8152, "22P02" => 245,
                "42P01" => 208, "42703" => 207, "42883" => 195, "42601" => 102, "40P01" => 1205, _ => 50000,
            },
            _ => 50000,
        };
        // The message is PostgreSQL's text, with its detail in parentheses, not SQL Server's
        // wording for the same error.
        var message = e is PostgresException p ? p.MessageText + (p.Detail != null ? " (" + p.Detail + ")" : "") : e.Message;
        Console.WriteLine($"Error {number}: {message}\n  in: {context}");
        r.Error(number, message);
        if (e is not PostgresException && e is not TdsError && db?.FullState != System.Data.ConnectionState.Open)
            throw new IOException("PostgreSQL connection lost", e);
    }
}
