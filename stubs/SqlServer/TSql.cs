// Stand-in for Microsoft SQL Server: rewrites the T-SQL that the project and EF6 send into PostgreSQL.
using System.Text;

namespace SqlServerStandIn;

enum K { Word, Name, Str, Num, Var, SysVar, Op }

/// <summary>A token, or (Kids != null) a parenthesised group of nodes.</summary>
sealed class Node
{
    public K Kind; public string Text = ""; public List<Node> Kids;
    public bool Is(string word) => Kids == null && (Kind == K.Word || Kind == K.Op) && Text.Equals(word, StringComparison.OrdinalIgnoreCase);
}

/// <summary>One statement to run: plain SQL, or a procedure call (EXEC).</summary>
sealed class Stmt
{
    public string Verb = "", Sql, Proc, Table, Condition;
    public List<ProcArg> Args;
    public List<Stmt> Then, Else;
}

sealed record ProcArg(string Name, string Sql, bool Output);

static class TSql
{
    public const string RowCount = "\u0001R", Identity = "\u0001I", Empty = "\u0002", Arg = "\u0003";

    static readonly HashSet<string> Hints = new(StringComparer.OrdinalIgnoreCase)
        { "NOLOCK", "READUNCOMMITTED", "READCOMMITTED", "ROWLOCK", "UPDLOCK", "HOLDLOCK", "READPAST", "TABLOCK", "TABLOCKX", "XLOCK", "PAGLOCK", "NOWAIT", "INDEX", "SERIALIZABLE" };

    static readonly Dictionary<string, string> DateStyles = new()
    {
        ["101"] = "MM/DD/YYYY", ["102"] = "YYYY.MM.DD", ["103"] = "DD/MM/YYYY", ["104"] = "DD.MM.YYYY", ["105"] = "DD-MM-YYYY",
        ["106"] = "DD Mon YYYY", ["108"] = "HH24:MI:SS", ["110"] = "MM-DD-YYYY", ["111"] = "YYYY/MM/DD", ["112"] = "YYYYMMDD",
        ["20"] = "YYYY-MM-DD HH24:MI:SS", ["120"] = "YYYY-MM-DD HH24:MI:SS", ["21"] = "YYYY-MM-DD HH24:MI:SS.MS",
        ["121"] = "YYYY-MM-DD HH24:MI:SS.MS", ["23"] = "YYYY-MM-DD", ["126"] = "YYYY-MM-DD\"T\"HH24:MI:SS.MS",
    };

    /// <summary>Splits text into a tree of tokens and groups; every identifier's spelling goes into names (lower case key).</summary>
    public static List<Node> Parse(string s, Dictionary<string, string> names)
    {
        var stack = new Stack<List<Node>>();
        var cur = new List<Node>();
        int i = 0, n = s.Length;
        while (i < n)
        {
            char c = s[i], d = i + 1 < n ? s[i + 1] : '\0';
            int start = i;
            if (char.IsWhiteSpace(c)) { i++; continue; }
            if (c == '-' && d == '-') { while (i < n && s[i] != '\n') i++; continue; }
            if (c == '/' && d == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
            var node = new Node();
            if ((c == 'N' || c == 'n') && d == '\'') { i++; start++; c = '\''; }
            if (c == '\'' || c == '[' || c == '"')
            {
                char close = c == '[' ? ']' : c;
                var sb = new StringBuilder();
                for (i++; i < n; i++)
                {
                    if (s[i] == close) { if (i + 1 < n && s[i + 1] == close) { sb.Append(close); i++; } else break; }
                    else sb.Append(s[i]);
                }
                i++;
                if (c == '\'') { node.Kind = K.Str; node.Text = "'" + sb.ToString().Replace("'", "''") + "'"; }
                else { node.Kind = K.Name; node.Text = sb.ToString(); names.TryAdd(node.Text.ToLowerInvariant(), node.Text); }
            }
            else if (c == '@')
            {
                i += d == '@' ? 2 : 1;
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '@' or '#' or '$')) i++;
                node.Kind = d == '@' ? K.SysVar : K.Var; node.Text = s[start..i];
            }
            else if (char.IsDigit(c) || (c == '.' && char.IsDigit(d)))
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] == '.' || ((s[i] == '+' || s[i] == '-') && (s[i - 1] == 'e' || s[i - 1] == 'E')))) i++;
                node.Kind = K.Num; node.Text = s[start..i];
            }
            else if (char.IsLetter(c) || c == '_' || c == '#')
            {
                while (i < n && (char.IsLetterOrDigit(s[i]) || s[i] is '_' or '#' or '$')) i++;
                node.Kind = K.Word; node.Text = s[start..i]; names.TryAdd(node.Text.ToLowerInvariant(), node.Text);
            }
            else if (c == '(') { stack.Push(cur); cur = new List<Node>(); i++; continue; }
            else if (c == ')')
            {
                i++;
                if (stack.Count == 0) throw new TdsError("Incorrect syntax near ')'.", 102);
                var group = new Node { Kids = cur };
                cur = stack.Pop(); cur.Add(group); continue;
            }
            else
            {
                string two = s.Substring(i, Math.Min(2, n - i));
                node.Kind = K.Op; node.Text = two is "<=" or ">=" or "<>" or "!=" ? two : c.ToString();
                i += node.Text.Length;
            }
            cur.Add(node);
        }
        if (stack.Count > 0) throw new TdsError("Incorrect syntax: missing ')'.", 102);
        return cur;
    }

    /// <summary>Translates a batch into PostgreSQL statements; param gives the placeholder for a @name, empty tells whether its value is ''.</summary>
    public static List<Stmt> Translate(string sql, Func<string, string> param, Predicate<string> empty, Dictionary<string, string> names)
    {
        return Translate(Parse(sql, names), param, empty);
    }

    static List<Stmt> Translate(List<Node> top, Func<string, string> param, Predicate<string> empty)
    {
        var result = new List<Stmt>();
        if (top.Count > 0 && top[0].Is("IF"))
        {
            // IF <condition> <statement> [ELSE <statements>], as EF sends it (Database.Exists).
            int k = top.FindIndex(1, x => x.Kind == K.Word && (x.Is("SELECT") || x.Is("INSERT") || x.Is("UPDATE") || x.Is("DELETE") || x.Is("EXEC")));
            int e = top.FindIndex(Math.Max(k, 0), x => x.Is("ELSE"));
            if (k < 0) throw new TdsError("Incorrect syntax near 'IF'.", 102);
            if (e < 0) e = top.Count;
            result.Add(new Stmt
            {
                Verb = "IF", Condition = new Tr(param).List(top.GetRange(1, k - 1)),
                Then = Translate(top.GetRange(k, e - k), param, empty),
                Else = e < top.Count ? Translate(top.GetRange(e + 1, top.Count - e - 1), param, empty) : new List<Stmt>(),
            });
            return result;
        }
        foreach (var st in Split(top))
        {
            var verb = st[0].Kind == K.Word ? st[0].Text.ToUpperInvariant() : "";
            if (verb is "EXEC" or "EXECUTE") { result.Add(Exec(st, param)); continue; }
            var stmt = new Stmt { Verb = verb };
            if (verb == "INSERT" && !st[1].Is("INTO")) st.Insert(1, new Node { Kind = K.Word, Text = "INTO" });
            if (verb == "DELETE" && !st[1].Is("FROM")) st.Insert(1, new Node { Kind = K.Word, Text = "FROM" });
            if (verb is "INSERT" or "UPDATE") { int j = verb == "INSERT" ? 2 : 1; stmt.Table = QualifiedName(st, ref j); MarkEmpty(st, j, empty); }
            stmt.Sql = new Tr(param).List(st);
            result.Add(stmt);
        }
        return result;
    }

    /// <summary>
    /// An empty string parameter stored into a column becomes a marker naming the column: SQL Server turns ''
    /// into 0 for a number column (and 1900-01-01 for a date), which the executor does once it knows the column's type.
    /// </summary>
    static void MarkEmpty(List<Node> st, int j, Predicate<string> empty)
    {
        bool IsEmpty(Node v) => v.Kind == K.Var && empty(v.Text);
        Node Marker(Node col) => new Node { Kind = K.Op, Text = Empty + col.Text.ToLowerInvariant() + Empty };
        if (st[0].Is("INSERT") && j + 1 < st.Count && st[j].Kids != null && st[j + 1].Is("VALUES"))
        {
            var cols = SplitCommas(st[j].Kids);
            for (int k = j + 2; k < st.Count && st[k].Kids != null; k += 2)
            {
                var vals = SplitCommas(st[k].Kids);
                if (vals.Count != cols.Count) return;
                for (int i = 0; i < vals.Count; i++)
                    if (vals[i].Count == 1 && IsEmpty(vals[i][0]) && cols[i].Count == 1) st[k].Kids[st[k].Kids.IndexOf(vals[i][0])] = Marker(cols[i][0]);
                if (k + 1 >= st.Count || !st[k + 1].Is(",")) break;
            }
        }
        if (st[0].Is("UPDATE"))
            for (int k = j + 1; k + 2 < st.Count && !st[k].Is("WHERE"); k++)
                if (st[k + 1].Is("=") && IsEmpty(st[k + 2]) && (k + 3 == st.Count || st[k + 3].Is(",") || st[k + 3].Is("WHERE")))
                    st[k + 2] = Marker(st[k]);
    }

    static List<List<Node>> Split(List<Node> top)
    {
        var all = new List<List<Node>>();
        var cur = new List<Node>();
        for (int i = 0; i < top.Count; i++)
        {
            var x = top[i];
            if (x.Is(";")) { if (cur.Count > 0) all.Add(cur); cur = new List<Node>(); continue; }
            if (cur.Count > 0 && x.Kids == null && x.Kind == K.Word && StartsStatement(cur, x)) { all.Add(cur); cur = new List<Node>(); }
            cur.Add(x);
        }
        if (cur.Count > 0) all.Add(cur);
        return all;
    }

    static bool StartsStatement(List<Node> cur, Node x)
    {
        var w = x.Text.ToUpperInvariant();
        if (w is "INSERT" or "UPDATE" or "DELETE" or "EXEC" or "EXECUTE") return true;
        if (w != "SELECT") return false;
        var prev = cur[^1];
        if (prev.Is("UNION") || prev.Is("ALL") || prev.Is("EXCEPT") || prev.Is("INTERSECT")) return false;
        if (cur[0].Is("INSERT")) return cur.Exists(n => n.Is("VALUES") || n.Is("SELECT"));
        if (cur[0].Is("WITH")) return cur.Exists(n => n.Is("SELECT"));
        return true;
    }

    /// <summary>Reads name(.name)* at j; returns it translated, without database and dbo parts.</summary>
    static string QualifiedName(List<Node> xs, ref int j)
    {
        var parts = new List<string>();
        while (j < xs.Count && xs[j].Kids == null)
        {
            var x = xs[j];
            if (x.Kind == K.Name) parts.Add(Quote(x.Text));
            else if (x.Kind == K.Word || x.Is("*")) parts.Add(x.Text);
            else break;
            j++;
            if (j < xs.Count && xs[j].Is(".")) j++; else break;
        }
        int dbo = parts.FindLastIndex(p => p.Trim('"').Equals("dbo", StringComparison.OrdinalIgnoreCase));
        if (dbo >= 0 && dbo < parts.Count - 1) parts.RemoveRange(0, dbo + 1);
        return string.Join(".", parts);
    }

    static string Quote(string name) => "\"" + name.ToLowerInvariant().Replace("\"", "\"\"") + "\"";

    public static string ProcName(string name) => name.Split('.')[^1].Trim('[', ']', '"', ' ');

    static Stmt Exec(List<Node> st, Func<string, string> param)
    {
        int j = 1;
        if (st.Count > 2 && st[1].Kind == K.Var && st[2].Is("=")) j = 3;
        var stmt = new Stmt { Verb = "EXEC", Proc = ProcName(QualifiedName(st, ref j)), Args = new List<ProcArg>() };
        foreach (var arg in SplitCommas(st.GetRange(j, st.Count - j)))
        {
            if (arg.Count == 0) continue;
            string name = null;
            if (arg.Count > 2 && arg[0].Kind == K.Var && arg[1].Is("=")) { name = arg[0].Text; arg.RemoveRange(0, 2); }
            bool output = arg[^1].Is("OUTPUT") || arg[^1].Is("OUT");
            if (output) arg.RemoveAt(arg.Count - 1);
            if (arg.Count == 1 && arg[0].Is("DEFAULT")) continue;
            stmt.Args.Add(new ProcArg(name, new Tr(param).List(arg), output));
        }
        return stmt;
    }

    static List<List<Node>> SplitCommas(List<Node> xs)
    {
        var all = new List<List<Node>> { new() };
        foreach (var x in xs) if (x.Is(",")) all.Add(new List<Node>()); else all[^1].Add(x);
        return all;
    }

    static string MapType(List<Node> t)
    {
        var name = t[0].Text.ToLowerInvariant();
        var args = t.Count > 1 && t[1].Kids != null ? string.Join("", t[1].Kids.Select(k => k.Text)) : null;
        bool max = args != null && args.Equals("max", StringComparison.OrdinalIgnoreCase);
        return name switch
        {
            "bit" => "boolean",
            "tinyint" or "smallint" => "smallint",
            "int" or "integer" => "integer",
            "bigint" => "bigint",
            "decimal" or "numeric" => args == null ? "numeric" : $"numeric({args})",
            "money" or "smallmoney" => "numeric(19,4)",
            "float" => "double precision",
            "real" => "real",
            "date" => "date",
            "datetime" or "datetime2" or "smalldatetime" => "timestamp",
            "datetimeoffset" => "timestamptz",
            "time" => "time",
            "char" or "nchar" => args == null ? "char(1)" : $"char({args})",
            "varchar" or "nvarchar" => args == null || max ? "text" : $"varchar({args})",
            "text" or "ntext" or "xml" or "sysname" or "sql_variant" => "text",
            "uniqueidentifier" => "uuid",
            "varbinary" or "binary" or "image" => "bytea",
            _ => name,
        };
    }

    /// <summary>Translation of one node list (a statement or a parenthesised group).</summary>
    sealed class Tr
    {
        readonly Func<string, string> param;
        public Tr(Func<string, string> param) { this.param = param; }

        public string List(List<Node> xs)
        {
            var o = new List<string>();
            string limit = null;
            bool order = false; // in an ORDER BY list: each item sorts NULLs first ascending, last descending, as SQL Server does
            void Nulls() => o.Add(o[^1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? "NULLS LAST" : "NULLS FIRST");
            for (int i = 0; i < xs.Count; i++)
            {
                var x = xs[i];
                var next = i + 1 < xs.Count ? xs[i + 1] : null;
                if (order && (x.Is(",") || x.Is("OFFSET") || x.Is("FETCH") || x.Is("OPTION") || x.Is("FOR") || x.Is("ROWS"))) { Nulls(); order = x.Is(","); }
                if (x.Is("ORDER") && next != null && next.Is("BY")) order = true;
                if (x.Kids != null)
                {
                    if (x.Kids.Count > 0 && x.Kids[0].Kind == K.Word && Hints.Contains(x.Kids[0].Text)) continue;
                    o.Add("(" + List(x.Kids) + ")");
                    continue;
                }
                switch (x.Kind)
                {
                    // IS [NOT] NULL gives an untyped parameter no type; as text it tests the same.
                    case K.Var: o.Add(next != null && next.Is("IS") ? $"CAST({param(x.Text)} AS text)" : param(x.Text)); continue;
                    case K.SysVar:
                        var sv = x.Text.ToUpperInvariant();
                        o.Add(sv == "@@ROWCOUNT" ? RowCount : sv == "@@IDENTITY" ? Identity
                            : throw new TdsError($"The stand-in does not support {x.Text}.", 137));
                        continue;
                    case K.Str: case K.Num: case K.Op: o.Add(x.Text); continue;
                }
                if (next != null && next.Is(".")) { o.Add(QualifiedName(xs, ref i)); i--; continue; }
                if (x.Kind == K.Name) { o.Add(Quote(x.Text)); continue; }
                var w = x.Text.ToUpperInvariant();
                if (w == "TOP" && next != null)
                {
                    limit = next.Kids != null ? List(next.Kids) : next.Kind == K.Var ? param(next.Text) : next.Text;
                    i++;
                    continue;
                }
                // Table hints, with or without WITH, are dropped and have no effect, unlike SQL
                // Server, where they change locking or the index used.
                if (w == "WITH" && next?.Kids != null && next.Kids.Count > 0 && next.Kids[0].Kind == K.Word && Hints.Contains(next.Kids[0].Text)) { i++; continue; }
                if ((w == "OUTER" || w == "CROSS") && next != null && next.Is("APPLY") && i + 2 < xs.Count && xs[i + 2].Kids != null)
                {
                    o.Add((w == "OUTER" ? "LEFT" : "CROSS") + " JOIN LATERAL (" + List(xs[i + 2].Kids) + ")");
                    i += 2;
                    if (i + 2 < xs.Count && xs[i + 1].Is("AS")) { o.Add("AS " + (xs[i + 2].Kind == K.Name ? Quote(xs[i + 2].Text) : xs[i + 2].Text)); i += 2; }
                    if (w == "OUTER") o.Add("ON TRUE");
                    continue;
                }
                if (next?.Kids != null && Function(w, next.Kids) is string f) { o.Add(f); i++; continue; }
                if (w == "LIKE")
                {
                    // Text columns ignore case through a collation that PostgreSQL's LIKE refuses; ILIKE under "C" ignores case too.
                    int left = o.Count - (o.Count > 1 && o[^1].Equals("NOT", StringComparison.OrdinalIgnoreCase) ? 2 : 1);
                    if (left >= 0) o[left] += " COLLATE \"C\"";
                    // Under ILIKE, [ ] in a pattern are plain characters, while SQL Server's LIKE
                    // reads them as character sets. The match also ignores case whatever the
                    // column's collation, where SQL Server follows the collation.
                    o.Add("ILIKE");
                    continue;
                }
                o.Add(w == "CURRENT_TIMESTAMP" ? "LOCALTIMESTAMP" : x.Text);
            }
            if (order) Nulls();
            if (limit != null) o.Add("LIMIT " + limit);
            return string.Join(" ", o);
        }

        string Function(string name, List<Node> kids)
        {
            var args = SplitCommas(kids);
            string A(int k) => List(args[k]);
            string Ts(int k) => $"CAST({A(k)} AS timestamp)";
            switch (name)
            {
                case "GETDATE": case "SYSDATETIME": return "LOCALTIMESTAMP";
                case "GETUTCDATE": case "SYSUTCDATETIME": return "(now() AT TIME ZONE 'UTC')";
                case "SCOPE_IDENTITY": return Identity;
                case "NEWID": return "gen_random_uuid()";
                case "ISNULL": return $"COALESCE({A(0)}, {A(1)})";
                case "LEN": return $"length(rtrim(CAST({A(0)} AS text)))";
                case "CHARINDEX":
                    // SQL Server takes a third argument as the start position, but here it throws.
                    if (args.Count > 2) throw new TdsError("The stand-in supports CHARINDEX with two arguments only.", 174);
                    return $"strpos(lower(CAST({A(1)} AS text)) COLLATE \"C\", lower(CAST({A(0)} AS text)))";
                case "REPLACE":
                    // PostgreSQL's replace refuses the case-insensitive collation; a regular expression under "C" ignores case as T-SQL's does.
                    string Plain(int k) => $"CAST({A(k)} AS text) COLLATE \"C\"";
                    return $"(regexp_replace({Plain(0)}, regexp_replace({Plain(1)}, '([^[:alnum:][:space:]_])', '\\\\\\1', 'g'), replace({Plain(2)}, '\\', '\\\\'), 'gi') COLLATE ci)";
                case "IIF": return $"(CASE WHEN {A(0)} THEN {A(1)} ELSE {A(2)} END)";
                case "COUNT": return $"CAST(count({List(kids)}) AS integer)";
                case "COUNT_BIG": return $"count({List(kids)})";
                case "YEAR": case "MONTH": case "DAY": return $"CAST(extract({name} FROM {Ts(0)}) AS integer)";
                case "DATEPART":
                    var part = Unit(args[0]);
                    // DATEPART(millisecond) gives PostgreSQL's milliseconds, which include the
                    // seconds (0 to 59999), while SQL Server gives 0 to 999.
                    return part == "dow" ? $"CAST(extract(dow FROM {Ts(1)}) + 1 AS integer)" : $"CAST(extract({part} FROM {Ts(1)}) AS integer)";
                case "DATEADD":
                    var u = Unit(args[0]);
                    var step = u == "quarter" ? "3 month" : u is "doy" or "dow" ? "1 day" : "1 " + u;
                    return $"({Ts(2)} + CAST({A(1)} AS integer) * INTERVAL '{step}')";
                case "DATEDIFF":
                    string a = Ts(1), b = Ts(2);
                    // A week difference here is whole days divided by 7, while SQL Server counts
                    // the Sunday boundaries crossed: Saturday to the next Sunday gives 0 here and
                    // 1 there. Quarter and millisecond, which SQL Server accepts, throw.
                    string expr = Unit(args[0]) switch
                    {
                        "year" => $"extract(year FROM {b}) - extract(year FROM {a})",
                        "month" => $"(extract(year FROM {b}) - extract(year FROM {a})) * 12 + extract(month FROM {b}) - extract(month FROM {a})",
                        "day" or "doy" or "dow" => $"CAST({b} AS date) - CAST({a} AS date)",
                        "week" => $"(CAST({b} AS date) - CAST({a} AS date)) / 7",
                        "hour" => $"extract(epoch FROM date_trunc('hour', {b}) - date_trunc('hour', {a})) / 3600",
                        "minute" => $"extract(epoch FROM date_trunc('minute', {b}) - date_trunc('minute', {a})) / 60",
                        "second" => $"extract(epoch FROM date_trunc('second', {b}) - date_trunc('second', {a}))",
                        var other => throw new TdsError($"The stand-in does not support DATEDIFF({other}).", 9810),
                    };
                    return $"CAST({expr} AS integer)";
                case "CAST":
                    int at = kids.FindLastIndex(k => k.Is("AS"));
                    return $"CAST({List(kids.GetRange(0, at))} AS {MapType(kids.GetRange(at + 1, kids.Count - at - 1))})";
                case "CONVERT":
                    var type = MapType(args[0]);
                    var style = args.Count > 2 ? List(args[2]) : null;
                    bool toText = type is "text" || type.StartsWith("varchar") || type.StartsWith("char");
                    bool toDate = type is "timestamp" or "date";
                    if (style != null && DateStyles.TryGetValue(style, out var fmt))
                    {
                        if (toText) return $"to_char({Ts(1)}, '{fmt}')";
                        if (toDate && !fmt.StartsWith("YYYY-")) return $"CAST(to_timestamp(CAST({A(1)} AS text), '{fmt}') AS {type})";
                    }
                    // A style that is not in the table is ignored, while SQL Server also applies
                    // styles to other conversions, such as float or binary to text.
                    return $"CAST({A(1)} AS {type})";
            }
            return null;
        }

        static string Unit(List<Node> arg) => arg[0].Text.ToLowerInvariant() switch
        {
            "year" or "yy" or "yyyy" => "year",
            "quarter" or "qq" or "q" => "quarter",
            "month" or "mm" or "m" => "month",
            "dayofyear" or "dy" or "y" => "doy",
            "day" or "dd" or "d" => "day",
            "week" or "wk" or "ww" => "week",
            "weekday" or "dw" or "w" => "dow",
            "hour" or "hh" => "hour",
            "minute" or "mi" or "n" => "minute",
            "second" or "ss" or "s" => "second",
            "millisecond" or "ms" => "milliseconds",
            var p => throw new TdsError($"Unknown date part '{p}'.", 155),
        };
    }
}
