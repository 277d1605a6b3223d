/*
 * Exercises PostgreSQL backup and restore against a real server. Setup runs initdb in a temp
 * folder, starts the server on a free loopback port, creates table t with rows 'one' and 'two',
 * and registers a local-folder account and a plan for that data directory. The tests need the
 * version 15 programs under Bin and psql on the path. Pg runs the server programs as the postgres
 * user when the tests run as root. Every test that leaves a server running stops it in a finally
 * block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class PostgreSqlTests
{
    /// <summary>
    /// Server programs of PostgreSQL 15; the plan's BaseDirectory is this folder's parent.
    /// </summary>
    private const string Bin = "/usr/lib/postgresql/15/bin/";

    [Fact]
    public void BacksUpTheRunningClusterWithItsWal()
    {
        var s = new Setup();
        try
        {
            Assert.True(s.Backup());
            // The description backup.xml is stored under the $service$ folder and names the
            // database.
            Assert.Contains("<DedupDatabaseName>postgres</DedupDatabaseName>", File.ReadAllText(Directory.GetFiles(Path.Combine(s.Storage, "PostgreSQL", "$service$", "backup.xml"))[0]));
            Assert.NotEmpty(Directory.GetDirectories(Path.Combine(s.Storage, "PostgreSQL", "base")));
            Assert.NotEmpty(Directory.GetDirectories(Path.Combine(s.Storage, "PostgreSQL", "pg_wal")));
            var history = new HistoryComparer(s.Connection, true, false).B();
            // A version 15 cluster's PG_VERSION holds "15\n"; its first stored version is read
            // back through the connection.
            Assert.Equal("15\n", new StreamReader(s.Connection.OpenStoredVersion(history.GetFile("/PostgreSQL/PG_VERSION").Versions[0].CloudPath)).ReadToEnd());
            // WAL segments are stored, while the server's postmaster.pid is left out.
            Assert.Contains(history.GetFiles(), f => f.HistoryPath.StartsWith("/PostgreSQL/pg_wal/0000"));
            Assert.DoesNotContain(history.GetFiles(), f => f.HistoryPath.EndsWith("postmaster.pid"));

            // A log file that fails to upload leaves the backup with no description file.
            File.WriteAllText(Path.Combine(s.Data, "pg_wal", "blocked"), "log");
            // A plain file sits where the storage expects the folder of versions for blocked, so
            // that log file's upload fails.
            File.WriteAllText(Path.Combine(s.Storage, "PostgreSQL", "pg_wal", "blocked"), "not a folder");
            Assert.False(s.Backup());
            // The failed run wrote no new description, so only the first run's backup.xml version
            // remains.
            Assert.Single(Directory.GetFiles(Path.Combine(s.Storage, "PostgreSQL", "$service$", "backup.xml")));
        }
        finally
        {
            s.Stop();
        }
    }

    [Fact]
    public void RestoresTheBackupOfThePointInTimeAndTheClusterStartsWithItsRows()
    {
        var s = new Setup();
        DateTime between;
        try
        {
            Assert.True(s.Backup());
            // Taken between the first backup and the insert of 'three', so a restore to this point
            // must predate that row.
            between = DateTime.Now;
            Psql(s.Port, "INSERT INTO t VALUES ('three');");
            Assert.True(s.Backup());
        }
        finally
        {
            // The source server is stopped before the restore so that only the restored cluster
            // runs later.
            s.Stop();
        }

        var restore = new RestorePlan { ID = Guid.NewGuid(), Name = "Pg restore", ConnectionID = s.Connection.ID.ToString(),
            Destination = Path.Combine(s.Folder, "restored"), RestorePlanType = RestorePlanType.PostgreSQL, RestoreType = RestoreType.Restore, PointInTime = between };
        var executor = new RestoreExecutor(restore);
        executor.SetLicenseBypassed(true);
        Assert.True(executor.Run());
        // The restored cluster lands in a "15.0" folder under the destination.
        string restored = Path.Combine(s.Folder, "restored", "15.0");
        // PostgreSQL refuses to start on a data directory whose permissions are looser than the
        // owner's.
        Run("chmod", "700 " + restored);
        int port = FreePort();
        Start(restored, port);
        try
        {
            // Only the rows from the first backup come back; 'three' was added after the point in
            // time.
            Assert.Equal("one,two", Psql(port, "SELECT string_agg(v, ',' ORDER BY v) FROM t;").Trim());
        }
        finally
        {
            Pg("pg_ctl", "-D " + restored + " -m fast -w stop", s.Folder);
        }
    }

    [Fact]
    public void LeftoverPostmasterPidOfAGoneServerStopsTheRun()
    {
        var s = new Setup();
        s.Stop();
        // postmaster.pid names process int.MaxValue and this data directory, so it looks like a
        // leftover from a server that no longer runs.
        File.WriteAllText(Path.Combine(s.Data, "postmaster.pid"), int.MaxValue + "\n" + s.Data + "\n");
        Assert.False(s.Backup());
        // The run stops before any storage folder is created.
        Assert.False(Directory.Exists(s.Storage));
    }

    private class Setup
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "pg-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Field initializers run before the constructor body, so the port is chosen before the
        /// server starts.
        /// </summary>
        public readonly int Port = FreePort();
        public readonly FileSystemConnection Connection;
        private readonly BackupPostgreSQLPlan plan;

        public Setup()
        {
            Directory.CreateDirectory(Folder);
            // Trust authentication lets psql and the engine connect as postgres with no password.
            Pg("initdb", "-D " + Data + " -U postgres -A trust", Folder);
            Start(Data, Port);
            Psql(Port, "CREATE TABLE t(v text); INSERT INTO t VALUES ('one'), ('two');");
            EngineSettings.DefaultSettingsFolder = Path.Combine(Folder, "settings");
            Connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Storage };
            EngineSettings.Instance.Accounts.Add(Connection);
            plan = new BackupPostgreSQLPlan { ID = Guid.NewGuid(), Name = "Pg", ConnectionID = Connection.ID.ToString(), DataDirectory = Data,
                BaseDirectory = "/usr/lib/postgresql/15", PgHostName = "127.0.0.1", PgPort = Port, PgUser = "postgres", PgDatabaseName = "postgres", xlogdir = "pg_wal" };
            TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        }

        public string Data { get { return Path.Combine(Folder, "data"); } }

        public string Storage { get { return Path.Combine(Folder, "storage"); } }

        public bool Backup()
        {
            var engine = new PostgreSqlBackupOperation(plan);
            engine.SetLicenseBypassed(true);
            return engine.Run();
        }

        public void Stop()
        {
            Pg("pg_ctl", "-D " + Data + " -m fast -w stop", Folder);
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static void Start(string data, int port)
    {
        // -w waits until the server is up. The options set the port, put the socket in the folder
        // holding the data directory and listen on loopback only. The log goes to a .log file next
        // to the data directory.
        Pg("pg_ctl", "-D " + data + " -l " + data + ".log -w -o \"-p " + port + " -k " + Path.GetDirectoryName(data) + " -c listen_addresses=127.0.0.1\" start", Path.GetDirectoryName(data));
    }

    // Runs a server program as the postgres user when the tests run as root (initdb and postgres refuse root).
    private static string Pg(string program, string arguments, string owned)
    {
        // Under root the whole folder is first given to postgres so the server can write its data,
        // socket and log there.
        bool root = Environment.UserName == "root";
        if (root)
            Run("chown", "-R postgres " + owned);
        return root ? Run("runuser", "-u postgres -- " + Bin + program + " " + arguments) : Run(Bin + program, arguments);
    }

    private static string Psql(int port, string sql)
    {
        // -X skips any psqlrc, and -A with -t prints bare unaligned rows, so a query's output is
        // just its values.
        return Run("psql", "-X -A -t -h 127.0.0.1 -p " + port + " -U postgres -d postgres -c \"" + sql + "\"");
    }

    private static string Run(string file, string arguments)
    {
        var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
        using (var process = Process.Start(info))
        {
            // Stdout is read to the end before stderr, then the process is awaited; a non-zero
            // exit fails the test with the command and its stderr.
            string output = process.StandardOutput.ReadToEnd();
            string error = process.StandardError.ReadToEnd();
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, file + " " + arguments + ": " + error);
            return output;
        }
    }
}
