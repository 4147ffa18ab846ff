// Stand-in for Microsoft SQL Server, used only to run this project locally.
// It listens for TDS on 127.0.0.1 and runs the T-SQL it receives on SQLite (Microsoft.Data.Sqlite),
// one file per database: <datadir>/<DatabaseName>.db. It is not SQL Server and keeps no canned answers.
//
// Usage:
//   dotnet stubs/SqlServer/bin/SqlServer.dll --data run/db [--schema db/schema.sql] [--port 1433]
//   dotnet stubs/SqlServer/bin/SqlServer.dll --data run/db [--schema db/schema.sql] --exec <DatabaseName> <file.sql>
//       runs a T-SQL script (batches split on GO lines, USE <db> switches database) and exits;
//       exit code 1 when a statement failed.
//
// The schema file (db/schema.sql; default: found by walking up from this program and from the
// current folder) is the T-SQL DDL of every database, in this format:
//   CREATE DATABASE GARRETRA_EDI_Center;      -- ignored
//   GO                                       -- batch separators: lines holding only GO
//   USE GARRETRA_EDI_Center;                 -- the statements after it belong to that database
//   GO
//   CREATE TABLE dbo.tb_useracess ( id_index int IDENTITY(1,1) PRIMARY KEY, ULogin nvarchar(50) NULL, ... );
//   CREATE INDEX ... ; INSERT INTO ... (seed rows, optional)
//   GO
//   USE GARRETRA_VenderProfile;
//   ...
// When a database file is missing it is created from the statements under its USE (statements
// before the first USE are ignored). DDL is translated to SQLite: dbo./brackets dropped,
// IDENTITY -> INTEGER PRIMARY KEY AUTOINCREMENT, declared types kept as written (so columns come
// back typed as declared), text columns COLLATE NOCASE (SQL Server's default collation is
// case-insensitive), DEFAULT kept, foreign keys/CHECK/ON [PRIMARY] dropped.
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn;

sealed class Column { public string Name, Decl, Hint; }

interface ISink
{
    void Result(IList<Column> cols, List<object[]> rows);
    void Done(string kind, long count);          // count < 0: no row count
    void Error(string msg);
    void Env(int type, string newValue, string oldValue);
    void Tran(int type);                         // 8 begin, 9 commit, 10 rollback
}

static class Program
{
    static int Main(string[] args)
    {
        string data = null, schema = null, execDb = null, execFile = null; int port = 1433;
        for (int i = 0; i < args.Length; i++)
            switch (args[i])
            {
                case "--data": data = args[++i]; break;
                case "--schema": schema = args[++i]; break;
                case "--port": port = int.Parse(args[++i], CultureInfo.InvariantCulture); break;
                case "--exec": execDb = args[++i]; execFile = args[++i]; break;
                default: Console.Error.WriteLine($"unknown option {args[i]}"); return Usage();
            }
        if (data == null) return Usage();
        Databases.DataDir = Path.GetFullPath(data);
        Directory.CreateDirectory(Databases.DataDir);
        Databases.SchemaPath = schema != null ? Path.GetFullPath(schema) : FindSchema();
        if (Databases.SchemaPath == null) Console.Error.WriteLine("stand-in: no db/schema.sql found; new databases start empty");
        if (execDb != null) return Exec(execDb, execFile);
        TdsConnection.Listen(port);
        return 0;
    }

    static int Usage()
    {
        Console.Error.WriteLine("usage: SqlServer --data <datadir> [--schema <schema.sql>] [--port 1433] [--exec <Database> <file.sql>]");
        return 2;
    }

    static string FindSchema()
    {
        foreach (var start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
            {
                var f = Path.Combine(d.FullName, "db", "schema.sql");
                if (File.Exists(f)) return f;
            }
        return null;
    }

    static int Exec(string db, string file)
    {
        var sink = new ConsoleSink();
        using var s = new Session(db);
        foreach (var batch in Databases.Batches(File.ReadAllText(file)))
            s.Execute(batch, new Dictionary<string, object>(), sink);
        return sink.Failed ? 1 : 0;
    }
}

/// <summary>Prints results of --exec.</summary>
sealed class ConsoleSink : ISink
{
    public bool Failed;
    public void Result(IList<Column> cols, List<object[]> rows)
    {
        Console.WriteLine(string.Join("\t", cols.Select(c => c.Name)));
        foreach (var r in rows) Console.WriteLine(string.Join("\t", r.Select(v => v == null ? "NULL" : Convert.ToString(v, CultureInfo.InvariantCulture))));
    }
    public void Done(string kind, long count) { if (count >= 0) Console.WriteLine($"({count} row{(count == 1 ? "" : "s")} affected)"); }
    public void Error(string msg) { Failed = true; Console.Error.WriteLine("Msg 50000: " + msg); }
    public void Env(int type, string nv, string ov) { if (type == 1) Console.WriteLine($"Changed database context to '{nv}'."); }
    public void Tran(int type) { }
}

/// <summary>The database files.</summary>
static class Databases
{
    public static string DataDir, SchemaPath;
    static readonly object Lock = new();

    public static SqliteConnection Open(string db)
    {
        if (db.Length == 0 || db.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || db.Contains(".."))
            throw new TsqlException($"Database '{db}' does not exist.");
        string path = Path.Combine(DataDir, db + ".db");
        lock (Lock) if (!File.Exists(path)) Create(db, path);
        return Connect(path);
    }

    static SqliteConnection Connect(string path)
    {
        var c = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 60 }.ToString());
        c.Open();
        TsqlFuncs.Register(c);
        using var cmd = c.CreateCommand();
        cmd.CommandText = "PRAGMA busy_timeout = 60000;"; cmd.ExecuteNonQuery();
        return c;
    }

    /// <summary>Creates the database file from the statements under USE &lt;db&gt; in the schema file.</summary>
    static void Create(string db, string path)
    {
        string tmp = path + ".new"; File.Delete(tmp);
        using (var c = Connect(tmp))
        {
            using (var cmd = c.CreateCommand()) { cmd.CommandText = "PRAGMA journal_mode = WAL;"; cmd.ExecuteNonQuery(); }
            int n = 0;
            if (SchemaPath != null && File.Exists(SchemaPath))
            {
                var stmts = new List<List<Tok>>(); string cur = null;
                foreach (var batch in Batches(File.ReadAllText(SchemaPath)))
                    foreach (var s in Tsql.Split(Tsql.Lex(batch)))
                    {
                        if (s[0].Is("USE") && s.Count > 1) { cur = s[1].T; continue; }
                        if (string.Equals(cur, db, StringComparison.OrdinalIgnoreCase)) stmts.Add(s);
                    }
                var log = new LogSink(db);
                using var sess = new Session(db, c);
                sess.Begin();
                foreach (var s in stmts) sess.Run(s, new Dictionary<string, object>(), log, out _);
                sess.Commit();
                n = stmts.Count;
            }
            Console.WriteLine($"stand-in: created {path} from {SchemaPath ?? "(no schema)"} ({n} statements)");
        }
        SqliteConnection.ClearAllPools();
        File.Move(tmp, path);
        foreach (var ext in new[] { "-wal", "-shm" }) if (File.Exists(tmp + ext)) File.Delete(tmp + ext);
    }

    sealed class LogSink : ISink
    {
        readonly string db; public LogSink(string d) => db = d;
        public void Result(IList<Column> cols, List<object[]> rows) { }
        public void Done(string kind, long count) { }
        public void Error(string msg) => Console.Error.WriteLine($"stand-in: schema statement for {db} failed: {msg}");
        public void Env(int type, string nv, string ov) { }
        public void Tran(int type) { }
    }

    /// <summary>Splits a script on lines holding only GO.</summary>
    public static IEnumerable<string> Batches(string text)
    {
        var sb = new System.Text.StringBuilder();
        foreach (var line in text.Replace("\r\n", "\n").Split('\n'))
        {
            var t = line.Trim().TrimEnd(';');
            if (t.Equals("GO", StringComparison.OrdinalIgnoreCase) || (t.StartsWith("GO ", StringComparison.OrdinalIgnoreCase) && int.TryParse(t[3..], out _)))
            { if (sb.Length > 0) yield return sb.ToString(); sb.Clear(); }
            else sb.Append(line).Append('\n');
        }
        if (sb.ToString().Trim().Length > 0) yield return sb.ToString();
    }
}

/// <summary>One connection's state: the database it is in, NOCOUNT, the open transaction.</summary>
sealed class Session : IDisposable
{
    public string Db; SqliteConnection conn; bool noCount, inTran; readonly bool owned = true;
    readonly Dictionary<string, Dictionary<string, string>> cols = new(StringComparer.OrdinalIgnoreCase);

    public Session(string db) { conn = Databases.Open(db); Db = db; }
    public Session(string db, SqliteConnection c) { conn = c; Db = db; owned = false; }
    public void Dispose() { if (inTran) Rollback(); if (owned) conn.Dispose(); }

    public void Interrupt() => SQLitePCL.raw.sqlite3_interrupt(conn.Handle);
    public void Reset() { if (inTran) Rollback(); noCount = false; }
    public void Begin() { if (!inTran) { Exec("BEGIN"); inTran = true; } }
    public void Commit() { if (inTran) { inTran = false; Exec("COMMIT"); } }
    public void Rollback() { if (inTran) { inTran = false; try { Exec("ROLLBACK"); } catch (SqliteException) { } } }
    void Exec(string sql) { using var c = conn.CreateCommand(); c.CommandText = sql; c.ExecuteNonQuery(); }

    /// <summary>Runs a batch; stops at the first failing statement, as an error that aborts the batch.</summary>
    public void Execute(string sql, Dictionary<string, object> pars, ISink sink)
    {
        List<List<Tok>> stmts;
        try { stmts = Tsql.Split(Tsql.Lex(sql)); }
        catch (Exception e) { sink.Error(e.Message); return; }
        foreach (var s in stmts) if (!Run(s, pars, sink, out _)) return;
    }

    public bool Run(List<Tok> toks, Dictionary<string, object> pars, ISink sink, out Stmt st)
    {
        st = null;
        try
        {
            var ctx = new Tsql.Ctx { Param = n => pars.TryGetValue(n, out var v) ? v : null, Columns = Columns, Db = Db };
            st = Tsql.Translate(toks, ctx);
            switch (st.Kind)
            {
                case "NOOP": sink.Done("", -1); break;
                case "NOCOUNT_ON": noCount = true; sink.Done("", -1); break;
                case "NOCOUNT_OFF": noCount = false; sink.Done("", -1); break;
                case "USE":
                    if (!owned) throw new TsqlException("USE is not allowed here.");
                    var nc = Databases.Open(st.Arg); Rollback(); conn.Dispose(); conn = nc; cols.Clear();
                    sink.Env(1, st.Arg, Db); Db = st.Arg; sink.Done("", -1); break;
                case "BEGIN": if (!inTran) { Begin(); sink.Tran(8); } sink.Done("", -1); break;
                case "COMMIT": if (inTran) { Commit(); sink.Tran(9); } sink.Done("", -1); break;
                case "ROLLBACK": if (inTran) { Rollback(); sink.Tran(10); } sink.Done("", -1); break;
                case "DDL": foreach (var part in st.Sql.Split(";\n")) Exec(part); cols.Clear(); sink.Done("", -1); break;
                default: Query(st, pars, sink); break;
            }
            return true;
        }
        catch (Exception e)
        {
            var msg = e is SqliteException se ? se.Message.Replace("SQLite Error " + se.SqliteErrorCode + ": ", "").Trim('\'', '.') : e.Message;
            sink.Error(msg + (st?.Sql is { Length: > 0 } q ? "  [SQLite: " + q + "]" : ""));
            return false;
        }
    }

    void Query(Stmt st, Dictionary<string, object> pars, ISink sink)
    {
        using var cmd = conn.CreateCommand();
        cmd.CommandText = st.Sql;
        foreach (var (k, v) in pars) if (st.Sql.Contains(k, StringComparison.OrdinalIgnoreCase)) cmd.Parameters.AddWithValue(k.ToLowerInvariant(), ToSqlite(v));
        using var r = cmd.ExecuteReader();
        if (r.FieldCount == 0) { sink.Done(st.Kind, noCount ? -1 : r.RecordsAffected); return; }
        var columns = new List<Column>();
        bool names = st.Names != null && st.Names.Count == r.FieldCount;
        for (int i = 0; i < r.FieldCount; i++)
        {
            string decl = null;
            try { decl = r.GetDataTypeName(i); } catch (Exception) { }
            string hint = names ? st.Hints[i] : null;
            if (decl == "INTEGER") { decl = null; hint ??= "int"; }                  // IDENTITY column, or an integer expression
            else if (decl is "REAL" or "TEXT" or "BLOB" or "") decl = null;         // no declared type: decide from the values
            else if (decl.ToLowerInvariant() is "decimal" or "numeric" or "dec" or "float") decl = FullDecl(r, i) ?? decl;   // precision and scale
            columns.Add(new Column { Name = names && st.Names[i] == "" ? "" : r.GetName(i), Decl = decl, Hint = hint });
        }
        var rows = new List<object[]>();
        while (r.Read())
        {
            var row = new object[r.FieldCount];
            for (int i = 0; i < row.Length; i++) row[i] = r.IsDBNull(i) ? null : r.GetValue(i);
            rows.Add(row);
        }
        sink.Result(columns, rows);
        sink.Done("SELECT", noCount ? -1 : rows.Count);
    }

    /// <summary>GetDataTypeName drops "(18,2)": read the declared type of the column the result comes from.</summary>
    string FullDecl(SqliteDataReader r, int i)
    {
        var row = r.GetSchemaTable().Rows[i];
        if (row["BaseTableName"] is string t && row["BaseColumnName"] is string c && Columns(t) is { } d && d.TryGetValue(c, out var decl)) return decl;
        return null;
    }

    static object ToSqlite(object v) => v switch
    {
        null or DBNull => DBNull.Value,
        string or long or double or byte[] => v,
        bool b => b ? 1L : 0L,
        int or short or byte or sbyte or ushort or uint => Convert.ToInt64(v, CultureInfo.InvariantCulture),
        float f => (double)f,
        decimal m => m.ToString(CultureInfo.InvariantCulture),
        DateTime d => d.TimeOfDay == TimeSpan.Zero ? d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
        TimeSpan t => t.ToString(@"hh\:mm\:ss", CultureInfo.InvariantCulture),
        Guid g => g.ToString().ToUpperInvariant(),
        _ => Convert.ToString(v, CultureInfo.InvariantCulture)
    };

    /// <summary>Declared column types of a table (for deciding what '+' means).</summary>
    Dictionary<string, string> Columns(string table)
    {
        if (cols.TryGetValue(table, out var d)) return d;
        d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        using (var cmd = conn.CreateCommand())
        {
            cmd.CommandText = "SELECT name, type FROM pragma_table_info($t)"; cmd.Parameters.AddWithValue("$t", table);
            using var r = cmd.ExecuteReader();
            while (r.Read()) d[r.GetString(0)] = r.GetString(1);
        }
        return cols[table] = d.Count == 0 ? null : d;
    }
}
