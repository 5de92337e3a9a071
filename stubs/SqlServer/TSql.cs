// Stand-in for SQL Server (not the real product): a small T-SQL tokenizer, a statement splitter
// (batches without ';', IF/ELSE, BEGIN/END) and the rewriting of T-SQL forms into SQLite SQL.
using System.Text;

namespace SqlServerStandIn;

enum TK { Word, Ident, Str, Num, Var, Op }

sealed class Tok
{
    public TK K; public string V; public bool Sp; public int Start, End; // V: word/op text, identifier name, string content
    public bool Is(string w) => K == TK.Word && string.Equals(V, w, StringComparison.OrdinalIgnoreCase);
    public bool IsOp(string o) => K == TK.Op && V == o;
    public string Name => K == TK.Word || K == TK.Ident ? V : null;
    public string Up => K == TK.Word ? V.ToUpperInvariant() : V;
    public string Sql() => K switch
    {
        TK.Ident => V.Contains(']') ? "\"" + V.Replace("\"", "\"\"") + "\"" : "[" + V + "]",
        TK.Str => "'" + V.Replace("'", "''") + "'",
        _ => V
    };
}

/// <summary>A statement: simple (T), IF (T = condition, Then, Else) or a BEGIN ... END block.</summary>
sealed class Stmt { public List<Tok> T; public Stmt Then, Else; public List<Stmt> Block; public bool If; public string Text; }

static class TSql
{
    static bool IdChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#' || c == '@';

    public static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>(); int i = 0, n = s.Length; bool sp = false;
        while (i < n)
        {
            char c = s[i]; int st = i;
            if (char.IsWhiteSpace(c)) { i++; sp = true; continue; }
            if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; sp = true; continue; }
            if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2); i = e < 0 ? n : e + 2; sp = true; continue; }
            var t = new Tok { Sp = sp, Start = st }; sp = false;
            if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; t.K = TK.Str; t.V = Quoted(s, ref i, '\''); }
            else if (c == '\'') { t.K = TK.Str; t.V = Quoted(s, ref i, '\''); }
            else if (c == '[') { t.K = TK.Ident; t.V = Quoted(s, ref i, ']'); }
            else if (c == '"') { t.K = TK.Ident; t.V = Quoted(s, ref i, '"'); }
            else if (c == '@') { i++; while (i < n && IdChar(s[i])) i++; t.K = TK.Var; t.V = s.Substring(st, i - st); }
            else if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
            {
                if (c == '0' && i + 1 < n && (s[i + 1] == 'x' || s[i + 1] == 'X')) { i += 2; while (i < n && Uri.IsHexDigit(s[i])) i++; }
                else
                {
                    while (i < n && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                    if (i < n && (s[i] == 'e' || s[i] == 'E')) { i++; if (i < n && (s[i] == '+' || s[i] == '-')) i++; while (i < n && char.IsDigit(s[i])) i++; }
                }
                t.K = TK.Num; t.V = s.Substring(st, i - st);
            }
            else if (char.IsLetter(c) || c == '_' || c == '#') { while (i < n && IdChar(s[i])) i++; t.K = TK.Word; t.V = s.Substring(st, i - st); }
            else
            {
                string two = i + 1 < n ? s.Substring(i, 2) : "";
                t.K = TK.Op; t.V = two is "<>" or "!=" or "<=" or ">=" or "||" or "!<" or "!>" ? two : c.ToString(); i += t.V.Length;
            }
            t.End = i; list.Add(t);
        }
        return list;
    }

    static string Quoted(string s, ref int i, char close)
    {
        var sb = new StringBuilder(); i++;
        while (i < s.Length)
        {
            if (s[i] == close) { if (i + 1 < s.Length && s[i + 1] == close) { sb.Append(close); i += 2; continue; } i++; return sb.ToString(); }
            sb.Append(s[i++]);
        }
        throw new SqlError(105, "Unclosed quotation mark after the character string '" + sb + "'.", 15);
    }

    // ---- statement splitting ----

    public static List<Stmt> Parse(string sql)
    {
        var p = new Splitter { t = Tokenize(sql), src = sql };
        var r = new List<Stmt>();
        while (p.p < p.t.Count) { if (p.t[p.p].IsOp(";")) p.p++; else r.Add(p.Statement()); }
        return r;
    }

    sealed class Splitter
    {
        public List<Tok> t; public int p; public string src;
        Tok At(int i) => i < t.Count ? t[i] : null;

        public Stmt Statement()
        {
            var f = t[p];
            if (f.Is("IF"))
            {
                p++; var s = new Stmt { If = true, T = Scan(true) };
                if (s.T.Count == 0 || p >= t.Count) throw Syntax(At(p) ?? f);
                s.Then = Statement();
                while (At(p)?.IsOp(";") == true) p++;
                if (At(p)?.Is("ELSE") == true) { p++; if (p >= t.Count) throw Syntax(t[p - 1]); s.Else = Statement(); }
                return s;
            }
            if (f.Is("BEGIN") && !(At(p + 1) is Tok n && (n.Is("TRAN") || n.Is("TRANSACTION") || n.Is("DISTRIBUTED"))))
            {
                p++; var b = new Stmt { Block = new List<Stmt>() };
                while (p < t.Count && !t[p].Is("END")) { if (t[p].IsOp(";")) p++; else b.Block.Add(Statement()); }
                if (p >= t.Count) throw new SqlError(102, "Incorrect syntax near 'BEGIN': END expected.", 15);
                p++; return b;
            }
            if (f.Is("ELSE") || f.Is("END")) throw Syntax(f);
            var st = new Stmt { T = Scan(false) };
            st.Text = src.Substring(st.T[0].Start, st.T[st.T.Count - 1].End - st.T[0].Start);
            return st;
        }

        static SqlError Syntax(Tok k) => new SqlError(156, $"Incorrect syntax near the keyword '{k.V}'.", 15);

        bool Module()
        {
            int i = p; if (!t[i].Is("CREATE") && !t[i].Is("ALTER")) return false;
            i++; if (At(i)?.Is("OR") == true) i += 2;
            var k = At(i);
            return k != null && (k.Is("PROC") || k.Is("PROCEDURE") || k.Is("VIEW") || k.Is("FUNCTION") || k.Is("TRIGGER"));
        }

        /// <summary>Tokens of one simple statement (or an IF condition) up to ';', ELSE/END, or the
        /// keyword that starts the next statement. CREATE PROCEDURE/VIEW/... take the rest of the batch.</summary>
        List<Tok> Scan(bool cond)
        {
            var r = new List<Tok>();
            if (!cond && Module()) { r.AddRange(t.GetRange(p, t.Count - p)); p = t.Count; return r; }
            string first = cond ? "IF" : t[p].Up; int depth = 0, cases = 0; bool body = false;
            for (; p < t.Count; p++)
            {
                var k = t[p];
                if (k.IsOp("(")) depth++;
                else if (k.IsOp(")")) depth--;
                else if (depth == 0 && cases == 0 && r.Count > 0)
                {
                    if (k.IsOp(";")) { p++; break; }
                    if (k.Is("ELSE") || k.Is("END")) break;
                    if (k.K == TK.Word && Starts(k.Up, first, r[r.Count - 1], ref body)) break;
                }
                if (k.Is("CASE")) cases++; else if (k.Is("END") && cases > 0) cases--;
                r.Add(k);
            }
            return r;
        }

        static bool Starts(string w, string first, Tok prev, ref bool body)
        {
            string pv = prev.Up;
            switch (w)
            {
                case "SELECT":
                    if (pv is "UNION" or "ALL" or "EXCEPT" or "INTERSECT" or "AS" or "FOR") return false;
                    if ((first == "INSERT" || first == "WITH") && !body) { body = true; return false; }
                    return true;
                case "VALUES": body = true; return false;
                case "INSERT": case "UPDATE": case "DELETE": case "MERGE":
                    if (pv is "ON" or "FOR" or "OF" or "AFTER" or ",") return false;
                    if (first == "WITH" && !body) { body = true; return false; }
                    return true;
                case "SET": return !(first is "UPDATE" or "ALTER" or "MERGE" || pv is "DELETE" or "UPDATE");
                case "CREATE": case "DROP": case "ALTER": return first != "ALTER";
                case "IF": return !(pv is "TABLE" or "PROCEDURE" or "PROC" or "VIEW" or "INDEX" or "DATABASE" or "FUNCTION" or "TRIGGER" or "COLUMN" or "CONSTRAINT");
                case "DECLARE": case "USE": case "BEGIN": case "COMMIT": case "ROLLBACK": case "EXEC": case "EXECUTE":
                case "PRINT": case "TRUNCATE": case "RETURN": case "SAVE": return true;
                default: return false;
            }
        }
    }

    // ---- rewriting ----

    static readonly HashSet<string> TextCols = new("TABLE_SCHEMA TABLE_NAME TABLE_CATALOG COLUMN_NAME ROUTINE_NAME ROUTINE_SCHEMA DATA_TYPE name".Split(' '), StringComparer.OrdinalIgnoreCase);
    static readonly HashSet<string> TypeNames = new(("nvarchar varchar nchar char ntext text int bigint smallint tinyint bit uniqueidentifier "
        + "datetime datetime2 date time smalldatetime decimal numeric money float real varbinary binary image xml sysname").Split(' '), StringComparer.OrdinalIgnoreCase);
    static readonly HashSet<string> NotAlias = new(("WHERE ORDER GROUP JOIN INNER LEFT RIGHT FULL OUTER CROSS ON UNION EXCEPT "
        + "INTERSECT HAVING LIMIT WITH SELECT INSERT UPDATE DELETE SET IF ELSE END").Split(' '), StringComparer.OrdinalIgnoreCase);

    /// <summary>Rewrites one statement's tokens to SQLite SQL. The catalog views and sys.databases become
    /// subqueries whose values go in as parameters (added to prms).</summary>
    public static string Rewrite(List<Tok> a, Session ctx, Dictionary<string, object> prms)
    {
        var o = new List<string>(); var limits = new Dictionary<int, string>(); int depth = 0;
        bool ddl = a.Count > 0 && (a[0].Is("CREATE") || a[0].Is("ALTER"));
        bool gap = false; // a skipped token leaves its space to the next
        void Emit(string s, bool sp = true) { o.Add((sp || gap) && o.Count > 0 ? " " + s : s); gap = false; }
        void Flush(int d) { if (limits.TryGetValue(d, out var l)) { Emit("LIMIT " + l); limits.Remove(d); } }
        Tok At(int i) => i >= 0 && i < a.Count ? a[i] : null;
        int Close(int i) { int d = 0; for (; i < a.Count; i++) { if (a[i].IsOp("(")) d++; else if (a[i].IsOp(")") && --d == 0) return i; } return a.Count - 1; }
        bool Texty(Tok k) => k != null && (k.K == TK.Str || (k.K == TK.Var && ctx.IsTextParam(k.V)) || (k.Name != null && TextCols.Contains(k.Name)));

        for (int i = 0; i < a.Count; i++)
        {
            var k = a[i]; var nx = At(i + 1); var pv = At(i - 1); bool sp = k.Sp || i == 0; gap |= k.Sp;
            if (k.Name != null && nx != null && nx.IsOp("."))
            {
                if (k.Name.Equals("dbo", StringComparison.OrdinalIgnoreCase))
                {   // [db].[dbo].[X] and dbo.X -> X
                    if (pv != null && pv.IsOp(".") && At(i - 2)?.Name != null) o.RemoveRange(o.Count - 2, 2);
                    i++; continue;
                }
                if (At(i + 2)?.IsOp(".") == true) { i += 2; continue; } // db..X -> X
                string view = At(i + 2)?.Name;
                string sub = view == null ? null : View(k.Name.ToUpperInvariant() + "." + view.ToUpperInvariant(), ctx, prms);
                if (sub != null)
                {
                    Emit("(" + sub + ")"); i += 2;
                    var al = At(i + 1);
                    if (al == null || !(al.K == TK.Ident || (al.K == TK.Word && !NotAlias.Contains(al.V)))) Emit("AS [" + view.ToUpperInvariant() + "]");
                    continue;
                }
            }
            switch (k.K)
            {
                case TK.Str: Emit(k.Sql(), sp); continue;
                case TK.Var:
                    string u = k.V.ToUpperInvariant();
                    Emit(u == "@@ROWCOUNT" ? "changes()" : u == "@@IDENTITY" ? "last_insert_rowid()" : u.StartsWith("@@") ? "__global('" + u.Substring(2) + "')" : k.V.ToLowerInvariant(), sp);
                    continue;
                case TK.Op:
                    if (k.V == "(") { depth++; Emit("(", sp); continue; }
                    if (k.V == ")") { Flush(depth); depth--; Emit(")", sp); continue; }
                    if (k.V == "+" && (Texty(pv) || Texty(nx))) { Emit("||"); continue; }
                    Emit(k.V, sp); continue;
            }
            string w = k.Up;
            if ((k.K == TK.Word || k.K == TK.Ident) && (w.Equals("nvarchar", StringComparison.OrdinalIgnoreCase) || w.Equals("varchar", StringComparison.OrdinalIgnoreCase)
                || w.Equals("varbinary", StringComparison.OrdinalIgnoreCase)) && nx != null && nx.IsOp("(") && At(i + 2)?.Is("MAX") == true && At(i + 3)?.IsOp(")") == true)
            {   // SQLite's type names take numbers only: keep the declared text by quoting it
                Emit("\"" + k.V + "(" + a[i + 2].V + ")\"", sp); i += 3; continue;
            }
            if (k.K == TK.Ident)
            {   // SSMS-style "[Name] [nvarchar](50)": the type's brackets go, so the declared type reads nvarchar(50)
                Emit(ddl && TypeNames.Contains(k.V) && pv?.K == TK.Ident ? k.V : k.Sql(), sp); continue;
            }
            if (k.K != TK.Word) { Emit(k.V, sp); continue; }
            switch (w)
            {
                // TOP n PERCENT sets no limit here, so every row comes back. WITH TIES is dropped,
                // so rows tied with the last one are cut. SQL Server returns that share of the
                // rows and keeps the ties.
                case "TOP" when pv != null && (pv.Is("SELECT") || pv.Is("DISTINCT") || pv.Is("ALL")):
                    string lim;
                    if (nx != null && nx.IsOp("(")) { int c = Close(i + 1); lim = "(" + Rewrite(a.GetRange(i + 2, c - i - 2), ctx, prms) + ")"; i = c; }
                    else { lim = nx?.K == TK.Var ? nx.V.ToLowerInvariant() : nx?.V; i++; }
                    if (At(i + 1)?.Is("PERCENT") == true) { i++; lim = null; }
                    if (At(i + 1)?.Is("WITH") == true && At(i + 2)?.Is("TIES") == true) i += 2;
                    if (lim != null) limits[depth] = lim;
                    continue;
                case "OFFSET" when nx != null && (At(i + 2)?.Up is "ROW" or "ROWS" || nx.IsOp("(")):
                {   // OFFSET n ROWS [FETCH NEXT m ROWS ONLY] -> LIMIT m OFFSET n
                    string Operand(ref int j) { int c = a[j].IsOp("(") ? Close(j) : j; var x = Rewrite(a.GetRange(j, c - j + 1), ctx, prms); j = c + 1; return x; }
                    int j = i + 1; string off = Operand(ref j), take = "-1"; j++;
                    if (At(j)?.Is("FETCH") == true) { j += 2; take = Operand(ref j); j += 2; }
                    Emit("LIMIT " + take + " OFFSET " + off); i = j - 1; continue;
                }
                // SCOPE_IDENTITY, like @@IDENTITY above, becomes SQLite's last_insert_rowid, which
                // any insert into a rowid table updates; in SQL Server only an insert into a table
                // with an identity column changes it.
                case "SCOPE_IDENTITY": Emit("last_insert_rowid", sp); continue;
                case "ISNULL" when nx != null && nx.IsOp("("): Emit("ifnull", sp); continue;
                // The index kind is dropped and has no effect here.
                case "CLUSTERED": case "NONCLUSTERED": continue;
                // The filegroup clause ON [PRIMARY] or TEXTIMAGE_ON [PRIMARY] is dropped.
                case "ON" or "TEXTIMAGE_ON" when nx?.Name != null && nx.Name.Equals("PRIMARY", StringComparison.OrdinalIgnoreCase) && At(i + 2)?.IsOp(".") != true:
                    i++; continue;
                // The whole parenthesized list is skipped, so hints such as NOLOCK and options
                // such as FILLFACTOR have no effect, unlike in SQL Server.
                case "WITH" when i > 0 && nx != null && nx.IsOp("("): i = Close(i + 1); continue; // table hints, index options
                case "COLLATE" when nx != null:
                    // Only a collation whose name contains _CI is mapped, and it becomes NOCASE;
                    // any other COLLATE clause is dropped, leaving SQLite's default comparison
                    // instead of the named collation's rules.
                    if (nx.V.IndexOf("_CI", StringComparison.OrdinalIgnoreCase) >= 0) Emit("COLLATE NOCASE"); i++; continue;
                // The IDENTITY keyword and its seed and increment are dropped, so numbering does
                // not start at the seed or step by the increment as it does in SQL Server.
                case "IDENTITY" when ddl:
                    if (nx != null && nx.IsOp("(")) i = Close(i + 1); continue;
                case "INSERT" when nx != null && !nx.Is("INTO") && !(pv != null && (pv.Is("ON") || pv.Is("FOR") || pv.Is("AFTER") || pv.IsOp(","))):
                    Emit("INSERT INTO", sp); continue;
                case "DELETE" when i == 0 && nx != null && !nx.Is("FROM"): Emit("DELETE FROM", sp); continue;
            }
            Emit(k.V, sp);
        }
        Flush(0);
        return string.Concat(o);
    }

    /// <summary>The types named by CAST in select lists, by column alias (SQLite keeps no declared type for a
    /// CAST; Entity Framework reads e.g. "CASE WHEN ... THEN cast(1 as bit) ELSE cast(0 as bit) END AS [C1]" as bool).</summary>
    public static Dictionary<string, string> CastTypes(List<Tok> a)
    {
        var r = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < a.Count; i++)
        {
            if (!a[i].Is("SELECT")) continue;
            for (int j = i + 1, d = 0, start = j; j <= a.Count; j++)
            {
                var k = j < a.Count ? a[j] : null;
                if (k != null && k.IsOp("(")) d++;
                else if (k != null && k.IsOp(")") && d > 0) d--;
                else if (d == 0 && (k == null || k.IsOp(",") || k.IsOp(")") || k.IsOp(";") || (k.K == TK.Word && k.Up is "FROM" or "WHERE" or "UNION" or "ORDER" or "GROUP" or "INTO" or "EXCEPT" or "INTERSECT")))
                {
                    CastItem(a, start, j, r); start = j + 1;
                    if (k == null || !k.IsOp(",")) break;
                }
            }
        }
        return r;
    }

    static void CastItem(List<Tok> a, int s, int e, Dictionary<string, string> r)
    {
        if (e - s < 3 || !a[e - 2].Is("AS") || a[e - 1].Name == null) return;
        string type = null;
        for (int i = s; i < e - 2; i++)
        {
            if (!a[i].Is("CAST") || !a[i + 1].IsOp("(")) continue;
            int d = 0, at = -1, j = i + 1;
            for (; j < e; j++) { if (a[j].IsOp("(")) d++; else if (a[j].IsOp(")") && --d == 0) break; else if (d == 1 && a[j].Is("AS")) at = j; }
            if (at < 0 || j >= e) return;
            string t = string.Concat(a.GetRange(at + 1, j - at - 1).Select(x => x.V));
            if (type != null && !type.Equals(t, StringComparison.OrdinalIgnoreCase)) return;
            type = t;
        }
        if (type != null) r[a[e - 1].Name] = type;
    }

    /// <summary>The catalog views, computed from the live SQLite schema, and sys.databases from the data folder.</summary>
    static string View(string name, Session ctx, Dictionary<string, object> prms)
    {
        const string userTables = " NOT LIKE 'sqlite~_%' ESCAPE '~' AND {0} <> '__procedures'";
        switch (name)
        {
            // Every table and view is reported in schema dbo.
            case "INFORMATION_SCHEMA.TABLES":
                prms["@__catalog"] = ctx.Db;
                return "SELECT @__catalog AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, "
                    + "CASE type WHEN 'view' THEN 'VIEW' ELSE 'BASE TABLE' END AS TABLE_TYPE FROM sqlite_master "
                    + "WHERE type IN ('table', 'view') AND name" + string.Format(userTables, "name");
            case "INFORMATION_SCHEMA.COLUMNS":
                prms["@__catalog"] = ctx.Db;
                return "SELECT @__catalog AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, m.name COLLATE NOCASE AS TABLE_NAME, "
                    + "p.name COLLATE NOCASE AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION, p.dflt_value AS COLUMN_DEFAULT, "
                    + "CASE WHEN p.\"notnull\" OR p.pk > 0 THEN 'NO' ELSE 'YES' END AS IS_NULLABLE, "
                    + "CASE WHEN p.type IN ('INT', 'INTEGER', 'TEXT', 'REAL', 'BLOB', 'ANY') THEN lower(p.type) ELSE p.type END AS DATA_TYPE "
                    + "FROM sqlite_master m JOIN pragma_table_info(m.name) p WHERE m.type = 'table' AND m.name" + string.Format(userTables, "m.name");
            // Every routine is reported with ROUTINE_TYPE PROCEDURE; SQL Server also lists
            // functions here, as FUNCTION.
            case "INFORMATION_SCHEMA.ROUTINES":
                prms["@__catalog"] = ctx.Db;
                return "SELECT @__catalog AS ROUTINE_CATALOG, 'dbo' COLLATE NOCASE AS ROUTINE_SCHEMA, name COLLATE NOCASE AS ROUTINE_NAME, "
                    + "'PROCEDURE' AS ROUTINE_TYPE, definition AS ROUTINE_DEFINITION FROM __procedures";
            case "INFORMATION_SCHEMA.VIEWS":
                prms["@__catalog"] = ctx.Db;
                return "SELECT @__catalog AS TABLE_CATALOG, 'dbo' COLLATE NOCASE AS TABLE_SCHEMA, name COLLATE NOCASE AS TABLE_NAME, "
                    + "sql AS VIEW_DEFINITION FROM sqlite_master WHERE type = 'view'";
            // Each database is reported ONLINE with state 0, and only four columns exist; SQL
            // Server's sys.databases has many more.
            case "SYS.DATABASES":
                var parts = new List<string>();
                foreach (var (db, id) in ctx.Databases())
                {
                    string pn = "@__db" + parts.Count; prms[pn] = db;
                    parts.Add($"SELECT {pn} COLLATE NOCASE AS name, {id} AS database_id, 0 AS state, 'ONLINE' AS state_desc");
                }
                return string.Join(" UNION ALL ", parts);
            default: return null;
        }
    }

    /// <summary>The object name of [db].[dbo].[X] / dbo.X / X, read from a token position.</summary>
    public static string ObjectName(List<Tok> a, ref int i)
    {
        string n = a[i].Name;
        while (i + 2 < a.Count && a[i + 1].IsOp(".") && a[i + 2].Name != null) { i += 2; n = a[i].Name; }
        i++;
        return n;
    }

    public static string ObjectName(string s)
    {
        var t = Tokenize(s ?? ""); int i = 0;
        return t.Count > 0 && t[0].Name != null ? ObjectName(t, ref i) : s;
    }
}
