// Stand-in for SQL Server (not the real product): one client connection — PRELOGIN, LOGIN7, SQL batches,
// RPC sp_executesql, transaction manager requests, attention — run on a SQLite connection to the database
// file; what SQLite cannot take (databases, procedures, transactions, SET, USE) is served here.
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

/// <summary>
/// Serves one client connection over TDS: Run answers PRELOGIN and LOGIN7 until a login succeeds,
/// then builds each reply to a batch, RPC or transaction-manager request in a fresh TdsWriter and
/// sends it as one message. Batches are parsed into statements that run in order until the first
/// error. Statements SQLite can run are rewritten and executed on the session's SQLite connection,
/// and the rest are answered here with SQL Server error numbers. Transactions are counted in
/// tranCount and reported to the client through ENVCHANGE tokens.
/// </summary>
sealed class Session
{
    readonly Server srv; readonly TcpClient client; readonly int spid; Stream ns;
    int packetSize = 4096, tranCount; long tranId, tranSeq;
    string user, loginDb; SqliteConnection conn; bool nocount;
    TdsWriter w; bool rpc, failed; // the request being answered
    Dictionary<string, object> prms = new();
    readonly HashSet<string> textParams = new();

    public Session(Server s, TcpClient c) { srv = s; client = c; spid = s.NextSpid(); }
    public string Db { get; private set; }
    public List<(string name, int id)> Databases() => srv.Databases();
    public bool IsTextParam(string name) => textParams.Contains(name.ToLowerInvariant());

    public void Run()
    {
        try
        {
            client.NoDelay = true; ns = client.GetStream();
            bool loggedIn = false;
            for (Message m; (m = Wire.Read(ns)) != null;)
            {
                if (!loggedIn)
                {
                    if (m.Type == 0x12) { Wire.Send(ns, Prelogin(), packetSize, spid); continue; }
                    if (m.Type != 0x10 || !Login(m.Data)) return;
                    loggedIn = true; continue;
                }
                w = new TdsWriter(); failed = rpc = false; prms = new Dictionary<string, object>(); textParams.Clear();
                if ((m.Status & 0x08) != 0) Reset((m.Status & 0x10) != 0); // sp_reset_connection
                var r = new TdsReader(m.Data);
                if (m.Type == 1) { r.SkipAllHeaders(); RunText(r.Rest()); End(); }
                else if (m.Type == 3) Rpc(r);
                else if (m.Type == 14) Tm(r);
                else if (m.Type == 6) w.Done(0xFD, 0x20, 0, 0); // attention
                else return;
                Wire.Send(ns, w.ToArray(), packetSize, spid);
            }
        }
        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
        catch (Exception e) { Console.Error.WriteLine("session " + spid + ": " + e); }
        finally { conn?.Dispose(); client.Close(); }
    }

    static byte[] Prelogin()
    {   // VERSION, ENCRYPTION (2: not supported), INSTOPT, THREADID, MARS, terminator; then their data
        var w = new TdsWriter(); int off = 26;
        foreach (var (token, len) in new[] { (0, 6), (1, 1), (2, 1), (3, 4), (4, 1) })
        { w.U8(token); w.U8(off >> 8); w.U8(off); w.U16(len << 8); off += len; }
        w.U8(0xFF); w.Raw(new byte[] { 13, 0, 0x0F, 0xA1, 0, 0, 2, 0, 0, 0, 0, 0, 0 });
        return w.ToArray();
    }

    bool Login(byte[] d)
    {
        string Field(int at, bool password = false)
        {   // offset/length pairs of LOGIN7; the password bytes are nibble-swapped and XORed with 0xA5
            int o = BitConverter.ToUInt16(d, at), n = BitConverter.ToUInt16(d, at + 2) * 2;
            var b = d.Skip(o).Take(n).ToArray();
            if (password) for (int i = 0; i < b.Length; i++) { int x = b[i] ^ 0xA5; b[i] = (byte)(((x & 0x0F) << 4) | (x >> 4)); }
            return Encoding.Unicode.GetString(b);
        }
        int requested = BitConverter.ToInt32(d, 8);
        user = Field(40); string pwd = Field(44, true), dbName = Field(68);
        if (dbName.Length == 0) dbName = "master";
        w = new TdsWriter();
        // Windows authentication is always refused here, whereas SQL Server accepts integrated
        // logins from trusted domains, so only the SQL logins given on the command line can
        // connect.
        if ((d[25] & 0x80) != 0 || BitConverter.ToUInt16(d, 80) > 0) // integrated security / SSPI
            w.Message(0xAA, 18452, 1, 14, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
        else if (!srv.Logins.TryGetValue(user, out string expected) || expected != pwd)
            w.Message(0xAA, 18456, 1, 14, $"Login failed for user '{user}'.");
        else if (srv.FindDb(dbName) == null)
        {
            w.Message(0xAA, 4060, 1, 11, $"Cannot open database \"{dbName}\" requested by the login. The login failed.");
            w.Message(0xAA, 18456, 1, 14, $"Login failed for user '{user}'.");
        }
        else
        {
            Open(dbName); loginDb = Db;
            packetSize = requested >= 512 && requested <= 32767 ? requested : 4096;
            w.EnvChange(1, Db, "master"); w.EnvChange(7, TdsWriter.Collation, new byte[0]); w.EnvChange(2, "us_english", "");
            w.LoginAck(); w.EnvChange(4, packetSize.ToString(), "4096"); w.Done(0xFD, 0, 0, 0);
            Wire.Send(ns, w.ToArray(), 4096, spid);
            return true;
        }
        w.Done(0xFD, 0x02, 0, 0);
        Wire.Send(ns, w.ToArray(), 4096, spid);
        return false;
    }

    void Open(string name)
    {
        string path = srv.FindDb(name) ?? throw new SqlError(911, $"Database '{name}' does not exist. Make sure that the name is entered correctly.");
        // Switching database disposes of the SQLite connection and sets the transaction count to
        // zero, so an open transaction ends with it. SQL Server keeps a transaction open across
        // USE.
        conn?.Dispose(); tranCount = 0;
        conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, ForeignKeys = true }.ToString());
        conn.Open();
        Db = Path.GetFileNameWithoutExtension(path);
        conn.CreateFunction("newid", () => Guid.NewGuid().ToString("D"), false);
        conn.CreateFunction("getdate", () => DateTime.Now.ToString(Values.DateTimeFormat), false);
        conn.CreateFunction("getutcdate", () => DateTime.UtcNow.ToString(Values.DateTimeFormat), false);
        conn.CreateFunction<string, object>("serverproperty", ServerProperty, true);
        conn.CreateFunction<string, object>("db_id", n => Databases().Where(x => x.name.Equals(n, StringComparison.OrdinalIgnoreCase)).Select(x => (object)(long)x.id).FirstOrDefault(), false);
        conn.CreateFunction<object>("db_id", () => (long)Databases().First(x => x.name.Equals(Db, StringComparison.OrdinalIgnoreCase)).id, false);
        conn.CreateFunction<object>("db_name", () => Db, false);
        conn.CreateFunction<string, object>("object_id", ObjectId, false);
        // The object type argument is ignored here, unlike SQL Server's OBJECT_ID, which returns
        // null when the object is not of the given type.
        conn.CreateFunction<string, string, object>("object_id", (n, t) => ObjectId(n), false);
        conn.CreateFunction<string, object>("len", s => s == null ? null : (object)(long)s.TrimEnd(' ').Length, true);
        conn.CreateFunction<string, object>("__global", Global, false);
        Sql("CREATE TABLE IF NOT EXISTS __procedures (name TEXT NOT NULL PRIMARY KEY COLLATE NOCASE, definition TEXT NOT NULL)");
    }

    /// <summary>
    /// These are fixed answers for one version and edition, unlike SQL Server, which reports the
    /// running instance. An unknown property gives null, as it does in SQL Server.
    /// </summary>
    static object ServerProperty(string p) => p?.ToLowerInvariant() switch
    {
        "engineedition" => 3L, "productversion" => "13.0.4001.0", "productlevel" => "SP1", "productmajorversion" => "13",
        "edition" => "Developer Edition (64-bit)", "collation" => "Latin1_General_CI_AS",
        "servername" or "machinename" => Environment.MachineName, "isintegratedsecurityonly" or "isclustered" => 0L, _ => null
    };

    object Global(string name) => name switch // @@NAME
    {
        "VERSION" => "SqlServerStandIn 13.0.4001.0 (stand-in for Microsoft SQL Server, on SQLite " + conn.ServerVersion + ")",
        "SERVERNAME" => Environment.MachineName, "SPID" => (long)spid, "TRANCOUNT" => (long)tranCount, "LANGUAGE" => "us_english", _ => null
    };

    object ObjectId(string name)
    {
        string n = TSql.ObjectName(name);
        var id = Scalar("SELECT rowid FROM sqlite_master WHERE name = @n COLLATE NOCASE AND type IN ('table', 'view')", n);
        if (id != null) return 1000 + (long)id;
        id = Scalar("SELECT rowid FROM __procedures WHERE name = @n", n);
        return id == null ? null : (object)(100000 + (long)id);
    }

    /// <summary>
    /// Here sp_reset_connection restores only the transaction, the database and NOCOUNT. SQL Server
    /// also resets other session state, such as temporary tables and the other SET options.
    /// </summary>
    void Reset(bool keepTran)
    {
        if (tranCount > 0 && !keepTran) Rollback();
        if (Db != loginDb) Open(loginDb);
        nocount = false;
        w.EnvChange(18, "", "");
    }

    void End()
    {
        if (rpc) w.ReturnStatus(failed ? -6 : 0);
        w.Done(rpc ? 0xFE : 0xFD, failed ? 0x02 : 0, 0, 0);
    }

    // DONE (batch) or DONEINPROC (sp_executesql) of one statement: more follows; in a transaction
    void Done(int status = 0, int curCmd = 0, long rows = 0) => w.Done(rpc ? 0xFF : 0xFD, status | 0x01 | (tranCount > 0 ? 0x04 : 0), curCmd, rows);

    void Fail(SqlError e)
    {
        if (Server.Trace || e.Number != 208) Console.Error.WriteLine($"session {spid}: error {e.Number}: {e.Message}");
        w.Error(e); Done(0x02); failed = true;
    }

    void Rpc(TdsReader r)
    {
        r.SkipAllHeaders(); rpc = true;
        int nl = r.U16(); string proc = nl == 0xFFFF ? null : r.Ucs2(nl); int procId = nl == 0xFFFF ? r.U16() : 0;
        r.U16(); // option flags
        var values = new List<object>();
        try
        {
            while (r.More && r.Peek < 0x80)
            {
                string name = r.BVarChar().ToLowerInvariant(); r.U8();
                object v = r.ParamValue(out bool text);
                if (name.Length > 0 && name[0] != '@') name = "@" + name;
                if (name.Length > 0) { prms[name] = v; if (text) textParams.Add(name); }
                values.Add(v);
            }
            if (procId != 10 && !(proc != null && proc.Trim('[', ']').EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase)))
                throw new SqlError(2812, $"Could not find stored procedure '{proc ?? procId.ToString()}'.");
            if (values.Count == 0 || !(values[0] is string sql)) throw new SqlError(214, "Procedure expects parameter '@statement' of type 'ntext/nchar/nvarchar'.");
            RunText(sql);
        }
        catch (SqlError e) { Fail(e); }
        End();
    }

    void Tm(TdsReader r)
    {
        r.SkipAllHeaders();
        try
        {
            int type = r.U16();
            if (type == 5) BeginTran();
            else if (type == 7 || type == 8)
            {
                r.BVarChar(); bool again = r.More && (r.U8() & 1) != 0;
                if (type == 7) { tranCount = Math.Min(tranCount, 1); Commit(); } else Rollback();
                if (again) BeginTran();
            }
            else if (type != 9) throw new SqlError(8509, "Distributed transactions are not supported by this SQL Server stand-in.");
            w.Done(0xFD, 0, 0, 0);
        }
        catch (SqlError e) { w.Error(e); w.Done(0xFD, 0x02, 0, 0); }
        catch (SqliteException e) { w.Error(Map(e)); w.Done(0xFD, 0x02, 0, 0); }
    }

    void BeginTran()
    {
        if (tranCount++ > 0) return;
        Sql("BEGIN"); tranId = ((long)spid << 32) | (uint)++tranSeq;
        w.EnvChange(8, BitConverter.GetBytes(tranId), new byte[0]);
    }

    void Commit()
    {
        if (tranCount == 0) throw new SqlError(3902, "The COMMIT TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        if (tranCount > 1) { tranCount--; return; }
        Sql("COMMIT"); tranCount = 0;
        w.EnvChange(9, new byte[0], BitConverter.GetBytes(tranId));
    }

    void Rollback()
    {
        if (tranCount == 0) throw new SqlError(3903, "The ROLLBACK TRANSACTION request has no corresponding BEGIN TRANSACTION.");
        tranCount = 0;
        try { Sql("ROLLBACK"); } catch (SqliteException) { } // SQLite may have rolled back already
        w.EnvChange(10, new byte[0], BitConverter.GetBytes(tranId));
    }

    // ---- statements ----

    void RunText(string sql)
    {
        if (Server.Trace) Console.Error.WriteLine($"session {spid} [{Db}]: {sql}");
        List<Stmt> list;
        try { list = TSql.Parse(sql); } catch (SqlError e) { Fail(e); return; }
        foreach (var s in list) if (!Exec(s)) return; // the batch stops at its first error
    }

    bool Exec(Stmt s)
    {
        try
        {
            if (s.Block != null) return s.Block.All(Exec);
            if (!s.If) { Simple(s.T, s.Text); return true; }
            var p = new Dictionary<string, object>(prms);
            var branch = (long)Scalar("SELECT CASE WHEN " + TSql.Rewrite(s.T, this, p) + " THEN 1 ELSE 0 END", p) != 0 ? s.Then : s.Else;
            return branch == null || Exec(branch);
        }
        catch (SqlError e) { Fail(e); }
        catch (SqliteException e) { Fail(Map(e)); }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException) { Fail(new SqlError(245, "Conversion failed: " + e.Message)); }
        return false;
    }

    void Simple(List<Tok> a, string text)
    {
        string f = a[0].Up, s1 = a.Count > 1 ? a[1].Up : "";
        switch (f)
        {
            case "USE": string old = Db; Open(a[1].Name ?? a[1].V); w.EnvChange(1, Db, old); Done(); return;
            case "SET":
                if (a[1].K == TK.Var) throw new SqlError(50000, "Variables are not supported by this SQL Server stand-in.");
                if (s1 == "NOCOUNT") nocount = a[2].Is("ON");
                Done(); return;
            case "BEGIN": BeginTran(); Done(); return;
            case "COMMIT": Commit(); Done(); return;
            case "ROLLBACK": Rollback(); Done(); return;
            // PRINT sends no text to the client here, whereas SQL Server returns the text as an
            // informational message.
            case "PRINT": Done(); return;
            case "DECLARE": throw new SqlError(50000, "Variables are not supported by this SQL Server stand-in.");
            // Only sp_executesql with a literal string runs. Procedures stored by CREATE PROCEDURE
            // are never executed here, while SQL Server runs them by name.
            case "EXEC": case "EXECUTE":
                if (a.Count > 2 && s1.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase) && a[2].K == TK.Str) { RunText(a[2].V); return; }
                throw new SqlError(2812, $"Could not find stored procedure '{(a.Count > 1 ? a[1].V : "")}'.");
        }
        if (f is "CREATE" or "ALTER" or "DROP")
        {
            int i = s1 == "OR" ? 4 : 2; string what = s1 == "OR" ? a[3].Up : s1;
            bool ifExists = a.Count > i + 1 && a[i].Is("IF") && a[i + 1].Is("EXISTS");
            if (ifExists) i += 2;
            if (what == "DATABASE") { DatabaseDdl(f, a[i].Name ?? a[i].V, ifExists); Done(); return; }
            if (what is "PROC" or "PROCEDURE") { Procedure(f == "CREATE" && s1 != "OR" ? 1 : f == "DROP" ? -1 : 0, a, i, ifExists, text); Done(); return; }
            if (what is "FUNCTION" or "TRIGGER") throw new SqlError(50000, $"{f} {what} is not supported by this SQL Server stand-in.");
            if (f == "ALTER" && what == "TABLE")
            {   // ALTER TABLE t ADD c1 ..., c2 ... / DROP COLUMN c1, c2: SQLite takes one column a statement
                TSql.ObjectName(a, ref i);
                int from = i + (a.Count > i + 1 && a[i].Is("DROP") && a[i + 1].Is("COLUMN") ? 2 : a[i].Is("ADD") ? 1 : 0), depth = 0;
                if (from > i)
                {
                    for (int k = from, start = from; k <= a.Count; k++)
                        if (k == a.Count || (depth == 0 && a[k].IsOp(","))) { Sql(TSql.Rewrite(a.Take(from).Concat(a.Skip(start).Take(k - start)).ToList(), this, prms)); start = k + 1; }
                        else depth += a[k].IsOp("(") ? 1 : a[k].IsOp(")") ? -1 : 0;
                    Done(); return;
                }
            }
        }
        Run(TSql.Rewrite(a, this, prms), f, TSql.CastTypes(a));
    }

    void DatabaseDdl(string verb, string name, bool ifExists)
    {
        if (verb == "ALTER") { if (srv.FindDb(name) == null) throw new SqlError(5011, $"Database '{name}' does not exist."); return; } // options: no-op
        lock (srv.Lock)
        {
            string path = srv.FindDb(name);
            if (verb == "CREATE")
            {
                if (path != null) throw new SqlError(1801, $"Database '{name}' already exists. Choose a different database name.");
                if (name.Length == 0 || name.Length > 128 || name.StartsWith(".") || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    throw new SqlError(102, $"Incorrect syntax near '{name}'.", 15);
                File.WriteAllBytes(Path.Combine(srv.Data, name + ".db"), new byte[0]);
                return;
            }
            if (path == null) { if (ifExists) return; throw new SqlError(3701, $"Cannot drop the database '{name}', because it does not exist or you do not have permission."); }
            name = Path.GetFileNameWithoutExtension(path);
            if (name.Equals("master", StringComparison.OrdinalIgnoreCase)) throw new SqlError(3708, "Cannot drop the database 'master' because it is a system database.");
            // Only this session's own database is checked, whereas SQL Server also refuses the
            // drop while any other connection is using the database.
            if (name == Db) throw new SqlError(3702, $"Cannot drop database \"{name}\" because it is currently in use.");
            foreach (var ext in new[] { "", "-journal", "-wal", "-shm" }) File.Delete(path + ext);
        }
    }

    /// <summary>Procedures are kept as their text in __procedures. mode: 1 create, 0 alter / create or alter, -1 drop.</summary>
    void Procedure(int mode, List<Tok> a, int i, bool ifExists, string text)
    {
        do
        {
            string name = TSql.ObjectName(a, ref i);
            if (mode < 0)
            {
                if (Sql("DELETE FROM __procedures WHERE name = @n", name) == 0 && !ifExists)
                    throw new SqlError(3701, $"Cannot drop the procedure '{name}', because it does not exist or you do not have permission.");
                continue;
            }
            if (mode > 0 && ObjectId(name) != null) throw new SqlError(2714, $"There is already an object named '{name}' in the database.");
            Sql("INSERT OR REPLACE INTO __procedures (name, definition) VALUES (@n, @d)", name, text);
            return;
        } while (i < a.Count && a[i++].IsOp(","));
    }

    /// <summary>Runs one SQLite statement; a result set goes out as COLMETADATA + ROWs, then DONE with the count.</summary>
    void Run(string sql, string first, Dictionary<string, string> castTypes)
    {
        if (Server.Trace) Console.Error.WriteLine($"session {spid} sqlite: {sql}");
        using var cmd = Command(sql, prms);
        using var rd = cmd.ExecuteReader();
        int n = rd.FieldCount;
        if (n == 0)
        {
            bool dml = first is "INSERT" or "UPDATE" or "DELETE" or "MERGE";
            int curCmd = first switch { "INSERT" => 0xC3, "DELETE" => 0xC4, "UPDATE" => 0xC5, _ => 0 };
            Done(dml && !nocount ? 0x10 : 0, curCmd, dml ? Math.Max(rd.RecordsAffected, 0) : 0);
            return;
        }
        // the declared types in full (GetDataTypeName cuts "decimal(18,2)" at the parenthesis): prepare again, read decltype
        var decl = new string[n]; var rows = new List<object[]>();
        if (SQLitePCL.raw.sqlite3_prepare_v2(conn.Handle, sql, out var stmt) == 0)
            using (stmt) for (int i = 0; i < n; i++) decl[i] = SQLitePCL.raw.sqlite3_column_decltype(stmt, i).utf8_to_string();
        for (int i = 0; i < n; i++) if (decl[i] == null) castTypes.TryGetValue(rd.GetName(i), out decl[i]);
        while (rd.Read())
        {
            var v = new object[n]; rd.GetValues(v);
            rows.Add(v.Select(x => x is DBNull ? null : x).ToArray());
        }
        var cols = Enumerable.Range(0, n).Select(i => Values.MakeColumn(rd.GetName(i), decl[i], rows, i)).ToArray();
        var t = new TdsWriter(); t.ColMetadata(cols); // built apart: a conversion error leaves no half result
        foreach (var row in rows) t.Row(cols, row);
        w.Append(t);
        Done(nocount ? 0 : 0x10, 0xC1, rows.Count);
    }

    SqliteCommand Command(string sql, Dictionary<string, object> p)
    {
        var cmd = conn.CreateCommand(); cmd.CommandText = sql;
        foreach (var kv in p) cmd.Parameters.AddWithValue(kv.Key, kv.Value ?? DBNull.Value);
        return cmd;
    }

    static Dictionary<string, object> Args(object[] v) => v.Select((x, i) => (k: i == 0 ? "@n" : "@d", x)).ToDictionary(e => e.k, e => e.x);
    int Sql(string sql, params object[] v) { using var c = Command(sql, v.Length > 0 ? Args(v) : prms); return c.ExecuteNonQuery(); }
    object Scalar(string sql, params object[] v) => Scalar(sql, Args(v));
    object Scalar(string sql, Dictionary<string, object> p) { using var c = Command(sql, p); var v = c.ExecuteScalar(); return v is DBNull ? null : v; }

    /// <summary>SQLite's errors as the SQL Server errors callers know.</summary>
    static SqlError Map(SqliteException e)
    {
        var m = Regex.Match(e.Message, @"^SQLite Error \d+: '(.*)'\.?$", RegexOptions.Singleline);
        string s = m.Success ? m.Groups[1].Value : e.Message, rest = s.Contains(": ") ? s.Substring(s.IndexOf(": ") + 2) : "";
        int dot = rest.LastIndexOf('.');
        if (s.StartsWith("no such table: ")) return new SqlError(208, $"Invalid object name '{rest}'.");
        if (s.StartsWith("no such column: ")) return new SqlError(207, $"Invalid column name '{rest}'.");
        if (s.StartsWith("no such function: ")) return new SqlError(195, $"'{rest}' is not a recognized built-in function name.", 15);
        if (s.StartsWith("UNIQUE constraint failed: ")) return new SqlError(2627, $"Violation of PRIMARY KEY or UNIQUE constraint. Cannot insert duplicate key ({rest}).", 14);
        if (s.StartsWith("NOT NULL constraint failed: "))
            return new SqlError(515, $"Cannot insert the value NULL into column '{rest.Substring(dot + 1)}', table '{rest.Substring(0, Math.Max(dot, 0))}'; column does not allow nulls.");
        if (s.StartsWith("FOREIGN KEY constraint failed")) return new SqlError(547, "The statement conflicted with a FOREIGN KEY constraint.");
        if ((m = Regex.Match(s, @"^(?:table|index|view) (.*) already exists$")).Success)
            return new SqlError(2714, $"There is already an object named '{m.Groups[1].Value.Trim('"', '[', ']')}' in the database.");
        if ((m = Regex.Match(s, "^near \"(.*)\": syntax error$")).Success) return new SqlError(102, $"Incorrect syntax near '{m.Groups[1].Value}'.", 15);
        return new SqlError(50000, "SQLite: " + s);
    }
}
