/*
 * Starts the web site once for a collection of tests and gives those tests direct access to its
 * two databases. SiteFixture rebuilds run/ with sap, ftp and mail folders and launches start.sh in
 * a new session. It then polls until port 1433 accepts a connection and the login page renders.
 * Dispose stops the whole process group. Db opens a new unpooled connection for each call, binds
 * positional @pN parameters and returns rows as plain object arrays.
 */
using System.Data.SqlClient;
using System.Diagnostics;
using System.Net.Sockets;
using Xunit;

namespace EdiCenter.Tests;

/// <summary>Clears run/, starts ./start.sh, waits for the site and stops it at the end.</summary>
public class SiteFixture : IDisposable
{
    /// <summary>
    /// Root is the nearest folder, walking up from the test binaries, that holds start.sh.
    /// </summary>
    public static readonly string Root = FindRoot();
    public static string RunDir => Path.Combine(Root, "run");
    readonly Process start;

    public SiteFixture()
    {
        // Removing run/ first keeps files from an earlier run, such as calls.log or FTP PDFs, out
        // of the assertions.
        if (Directory.Exists(RunDir))
            Directory.Delete(RunDir, true);
        foreach (var dir in new[] { "sap", "ftp", "mail" })
            Directory.CreateDirectory(Path.Combine(RunDir, dir));
        // setsid makes start.sh lead a new process group whose id equals its pid, which Dispose
        // uses to signal every child.
        start = Process.Start(new ProcessStartInfo("setsid", "./start.sh")
        {
            WorkingDirectory = Root,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        // The redirected output is read and dropped so the pipes keep draining.
        start.OutputDataReceived += (_, e) => { };
        start.ErrorDataReceived += (_, e) => { };
        start.BeginOutputReadLine();
        start.BeginErrorReadLine();
        var until = DateTime.Now.AddMinutes(3);
        while (true)
        {
            // Errors while the site boots are swallowed until the three-minute deadline; after it,
            // the exception propagates.
            try
            {
                if (PortOpen(1433) && new Browser().Get("Default.aspx").Contains("txtUser"))
                    break;
            }
            catch (Exception) when (DateTime.Now < until)
            {
            }
            // This covers a site that answers but never shows txtUser before the deadline.
            if (DateTime.Now > until)
                throw new TimeoutException("the site did not start");
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// A successful TCP connect counts as the database listening, and the client is closed at once.
    /// </summary>
    static bool PortOpen(int port)
    {
        try
        {
            using var client = new TcpClient("127.0.0.1", port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    static string FindRoot()
    {
        var dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "start.sh")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }

    public void Dispose()
    {
        // The negative id after "--" sends SIGTERM to the whole group made by setsid, then up to
        // 20 seconds are allowed for the script to exit.
        Process.Start("kill", "-TERM -- -" + start.Id).WaitForExit();
        start.WaitForExit(20000);
    }
}

/// <summary>
/// Test classes marked [Collection("site")] share one SiteFixture and don't run in parallel with
/// each other.
/// </summary>
[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture>
{
}

/// <summary>Seeds and reads the two databases through the SQL Server stand-in.</summary>
public static class Db
{
    public const string Edi = "GARRETRA_EDI_Center";
    public const string Vender = "GARRETRA_VenderProfile";

    static SqlCommand Command(SqlConnection conn, string sql, object[] args)
    {
        var cmd = new SqlCommand(sql, conn);
        for (int i = 0; i < args.Length; i++)
            cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
        return cmd;
    }

    static SqlConnection Open(string db)
    {
        // With pooling off, each call really opens and closes its own connection.
        var conn = new SqlConnection($"Server=127.0.0.1,1433;UID=sa;PASSWORD=sa;Database={db};Pooling=false");
        conn.Open();
        return conn;
    }

    /// <summary>Runs a statement with @p0, @p1... bound to args.</summary>
    public static int Exec(string db, string sql, params object[] args)
    {
        using var conn = Open(db);
        return Command(conn, sql, args).ExecuteNonQuery();
    }

    public static List<object[]> Rows(string db, string sql, params object[] args)
    {
        using var conn = Open(db);
        using var reader = Command(conn, sql, args).ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            // Each row is copied into a new array of FieldCount values, and database NULLs come
            // back as DBNull.Value.
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    /// <summary>
    /// Returns the first column of the first row, or null when the query yields no rows.
    /// </summary>
    public static object Scalar(string db, string sql, params object[] args) =>
        Rows(db, sql, args).FirstOrDefault()?[0];
}
