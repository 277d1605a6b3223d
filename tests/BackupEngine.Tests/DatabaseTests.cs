/*
 * Tests SQL Server and Exchange database backup and restore engines against folder-based servers
 * set in EngineSettings. Setup makes a 20000-byte sales.mdf under servers/SQL1, a staging folder,
 * a storage account and a plan that selects only sales. WritePage changes one byte of an 8192-byte
 * page, giving differential and log runs a change to store. SqlServerBackup runs each backup with
 * the chosen BackupType and DatabaseRestoreWorker runs the restore plans. Results are checked from
 * stored file sizes, the history chain, PlanStatus and the notification outbox. The Exchange test
 * builds its own database and log folders and reads the writer log left beside them.
 */
using System;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using Xunit;

public class DatabaseTests
{
    [Fact]
    public void BacksUpFullThenDifferentialAndLogOfTheChosenDatabases()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        // A second database on the same server that the plan does not select; it must not be
        // stored.
        File.WriteAllBytes(Path.Combine(folder, "servers", "SQL1", "other.mdf"), new byte[100]);

        Assert.True(Run(plan, BackupType.Full));
        WritePage(folder, 1, 7);
        Assert.True(Run(plan, BackupType.Differential));
        WritePage(folder, 0, 9);
        Assert.True(Run(plan, BackupType.LogTransaction));

        string stored = Path.Combine(connection.RootPath, "MSSQL", "SQL1", "sales");
        // Sizes are sorted ascending. The differential (page 1 changed) and the log (page 0
        // changed) each carry 8192 for one page, and the full carries the whole 20000 bytes, each
        // with the other terms of its sum.
        Assert.Equal(new long[] { 12 + 8192 + 4, 12 + 8192 + 4, 12 + 20000 + 12 }, StoredSizes(stored));
        Assert.False(Directory.Exists(Path.Combine(connection.RootPath, "MSSQL", "SQL1", "other")));
        // No staged files are left under staging/SQL1 after the runs.
        Assert.Empty(Directory.GetFiles(Path.Combine(folder, "staging", "SQL1")));
        // The history holds a single chain for sales, with the full, differential and log versions
        // in run order.
        var chain = HistoryStore.Create(connection, true).GetInstanceHistory("SQL1").GetDatabaseHistory("sales").FullHistory.Single();
        Assert.Equal(new[] { BackupType.Full, BackupType.Differential, BackupType.LogTransaction }, chain.Versions.Select(v => v.BackupType).ToArray());

        // With one version kept, the next full run deletes the previous chain's three stored files
        // and leaves only its own full.
        plan.RetentionNumberOfVersions = 1;
        System.Threading.Thread.Sleep(1000);
        Assert.True(Run(plan, BackupType.Full));
        Assert.Equal(new long[] { 12 + 20000 + 12 }, StoredSizes(stored));
        Assert.Equal(3, PlanStatus.Load(plan.ID).DeletedFileCount);
    }

    [Fact]
    public void DifferentialWithNoFullBeforeItIsMadeFull()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);

        Assert.True(Run(plan, BackupType.Differential));

        // One stored file of full size, 12 + 20000 + 12, held in the chain as a Full: a
        // differential with no full before it is run as a full.
        Assert.Equal(new long[] { 12 + 20000 + 12 }, StoredSizes(Path.Combine(connection.RootPath, "MSSQL", "SQL1", "sales")));
        var chain = HistoryStore.Create(connection, true).GetInstanceHistory("SQL1").GetDatabaseHistory("sales").FullHistory.Single();
        Assert.Equal(BackupType.Full, chain.Versions.Single().BackupType);
    }

    [Fact]
    public void LogBackupRefusedByTheRecoveryModelEndsWithAWarning()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        Assert.True(Run(plan, BackupType.Full));
        // With an empty sales.simple file beside the database, the next log run returns false and
        // the plan ends in Warning, not BackupFailed.
        File.WriteAllText(Path.Combine(folder, "servers", "SQL1", "sales.simple"), string.Empty);

        Assert.False(Run(plan, BackupType.LogTransaction));
        Assert.Equal(ExecutionStatus.Warning, PlanStatus.Load(plan.ID).Mode);
    }

    [Fact]
    public void VerifiedDifferentialAndLogRunsAreStored()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        // Verify is on for all three runs; each still stores its file and empties the staging
        // folder.
        plan.Verify = true;
        Assert.True(Run(plan, BackupType.Full));
        WritePage(folder, 1, 7);
        Assert.True(Run(plan, BackupType.Differential));
        Assert.True(Run(plan, BackupType.LogTransaction));

        Assert.Equal(3, StoredSizes(Path.Combine(connection.RootPath, "MSSQL", "SQL1", "sales")).Length);
        Assert.Empty(Directory.GetFiles(Path.Combine(folder, "staging", "SQL1")));
    }

    [Fact]
    public void ReportCountsTheStoredDatabases()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        File.WriteAllBytes(Path.Combine(folder, "servers", "SQL1", "other.mdf"), new byte[100]);
        // Both databases are selected, and the notification is read back from the file written to
        // OutboxFolder.
        plan.Databases.Add("other");
        plan.Notification.SendNotification = true;
        EngineSettings.Instance.NotificationSettings.UseSMTPServer = true;
        EngineSettings.Instance.NotificationSettings.OutboxFolder = Path.Combine(folder, "outbox");

        Assert.True(Run(plan, BackupType.Full));

        // Single() requires exactly one message in the outbox; its DatabasesCopied line counts
        // both databases.
        Assert.Contains("DatabasesCopied: 2" + Environment.NewLine, File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "outbox")).Single()));
    }

    [Fact]
    public void RestoresTheChainIntoTheServerUnderTheNewName()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        Assert.True(Run(plan, BackupType.Full));
        WritePage(folder, 1, 7);
        Assert.True(Run(plan, BackupType.Differential));
        WritePage(folder, 2, 9);
        Assert.True(Run(plan, BackupType.LogTransaction));

        // Restores SQL1's chain into instance SQL2, renaming sales to sales_copy.
        var restore = new RestoreDatabasePlan { ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), InstanceName = "SQL1", DestinationInstanceName = "SQL2" };
        restore.Databases.Add(new RestoreDatabase { DatabaseName = "sales", NewDatabaseName = "sales_copy" });
        restore.Notification.SendNotification = true;
        EngineSettings.Instance.NotificationSettings.UseSMTPServer = true;
        EngineSettings.Instance.NotificationSettings.OutboxFolder = Path.Combine(folder, "outbox");
        Assert.True(Run(restore));

        // The restored file must equal the source after both later page changes, so the
        // differential's and the log's changes both reach the restored copy.
        Assert.Equal(File.ReadAllBytes(Path.Combine(folder, "servers", "SQL1", "sales.mdf")), File.ReadAllBytes(Path.Combine(folder, "servers", "SQL2", "sales_copy.mdf")));
        // Only the first outbox file is read.
        Assert.Contains("DatabasesCopied: 1" + Environment.NewLine, File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "outbox"))[0]));
    }

    [Fact]
    public void RestoreChainIsTheFullTheLastDifferentialAndTheLogsAfterIt()
    {
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan plan);
        Assert.True(Run(plan, BackupType.Full));
        BackUpPageChange(folder, plan, 0, BackupType.LogTransaction);
        BackUpPageChange(folder, plan, 1, BackupType.Differential);
        BackUpPageChange(folder, plan, 2, BackupType.LogTransaction);

        var restore = new RestoreDatabaseFilesPlan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString(), InstanceName = "SQL1", TargetFolder = Path.Combine(folder, "files") };
        restore.Databases.Add(new RestoreDatabase { DatabaseName = "sales" });
        Assert.True(Run(restore));

        // Restored files, sorted by name, are as follows. The full is 12 + 20000 + 12. The
        // differential, taken after pages 0 and 1 changed, holds two pages. The last log holds
        // page 2, which starts at 2 × 8192 = 16384 and so has only 20000 − 16384 = 3616 bytes. The
        // first log, taken before the differential, is not among the three files.
        Assert.Equal(new long[] { 12 + 20000 + 12, 12 + 2 * (8192 + 4), 12 + 3616 + 4 }, Directory.GetFiles(restore.TargetFolder).OrderBy(f => f).Select(f => new FileInfo(f).Length).ToArray());
    }

    [Fact]
    public void BacksUpTheExchangeDatabaseAndLogsFromTheSnapshot()
    {
        // Setup is used here only for its folder, settings and account; its SQL plan is not run.
        string folder = Setup(out FileSystemConnection connection, out BackupDatabasePlan unused);
        string exchange = Path.Combine(folder, "exchange");
        Directory.CreateDirectory(Path.Combine(exchange, "DB1", "logs"));
        File.WriteAllText(Path.Combine(exchange, "DB1", "DB1.edb"), "database pages");
        File.WriteAllText(Path.Combine(exchange, "DB1", "logs", "E0000000001.log"), "log one");
        File.WriteAllText(Path.Combine(exchange, "DB1", "logs", "E00.chk"), "checkpoint");
        File.WriteAllText(Path.Combine(exchange, "DB1", "logs", "notes.txt"), "not a log");
        EngineSettings.Instance.ExchangeFolder = exchange;
        var plan = new BackupExchangePlan { ID = Guid.NewGuid(), Name = "Exchange", ConnectionID = connection.ID.ToString(), ExchangeVersion = "15.1" };
        plan.Databases.Add(new Database { Name = "DB1", DataFilePath = Path.Combine(exchange, "DB1", "DB1.edb"), LogFolderPath = Path.Combine(exchange, "DB1", "logs") });
        var engine = new ExchangeBackupEngine(plan);
        engine.SetLicenseBypassed(true);

        Assert.True(engine.Run());

        // Exchange backups are stored under Exchange, the machine name and the database name.
        string stored = Path.Combine(connection.RootPath, "Exchange", Environment.MachineName, "DB1");
        // Each stored file is a folder. The folders matching E* are the log and the checkpoint
        // under Logs, ordered by length so the longer log name comes first.
        Assert.Equal(new[] { Path.Combine("Logs", "E0000000001.log"), Path.Combine("Logs", "E00.chk") }, Directory.GetDirectories(stored, "E*", SearchOption.AllDirectories).Select(d => d.Substring(stored.Length + 1)).OrderByDescending(n => n.Length).ToArray());
        Assert.Equal("database pages", File.ReadAllText(Directory.GetFiles(Path.Combine(stored, "DB1.edb")).Single()));
        // The stored backup.xml names the database, and the history holds one version of it.
        Assert.Contains("<DatabaseName>DB1</DatabaseName>", File.ReadAllText(Directory.GetFiles(Path.Combine(stored, "backup.xml")).Single()));
        Assert.Single(new HistoryComparer(connection, true, false).B().GetFile("/Exchange/" + Environment.MachineName + "/DB1/backup.xml").Versions);
        // The writer log in the Exchange folder gets a line per database ending in its name and
        // outcome.
        Assert.EndsWith(" DB1 completed", File.ReadAllLines(Path.Combine(exchange, "writer.log")).Single());

        // DB2's data file was never created, so this run fails with BackupFailed and the writer
        // log's last line reports DB2 failed.
        plan.Databases.Add(new Database { Name = "DB2", DataFilePath = Path.Combine(exchange, "DB2", "DB2.edb") });
        engine = new ExchangeBackupEngine(plan);
        engine.SetLicenseBypassed(true);
        Assert.False(engine.Run());
        Assert.Equal(ExecutionStatus.BackupFailed, PlanStatus.Load(plan.ID).Mode);
        Assert.EndsWith(" DB2 failed", File.ReadAllLines(Path.Combine(exchange, "writer.log")).Last());

        // DB2 is removed and DB1 is moved into storage group SG1, whose log folder was never
        // created. The run fails again, and the writer log names the group before the database.
        plan.Databases.RemoveAt(1);
        plan.Databases[0].StorageGroupName = "SG1";
        plan.StorageGroups.Add(new StorageGroup { Name = "SG1", LogPath = Path.Combine(exchange, "SG1", "logs") });
        engine = new ExchangeBackupEngine(plan);
        engine.SetLicenseBypassed(true);
        Assert.False(engine.Run());
        Assert.Equal(ExecutionStatus.BackupFailed, PlanStatus.Load(plan.ID).Mode);
        Assert.Contains(" SG1 DB1 failed", File.ReadAllText(Path.Combine(exchange, "writer.log")));
    }

    /// <summary>
    /// Pauses one second, writes 5 into the given page and backs up with the given type; the
    /// restore chain test calls it once per run after the full.
    /// </summary>
    private static void BackUpPageChange(string folder, BackupDatabasePlan plan, int page, BackupType type)
    {
        System.Threading.Thread.Sleep(1000);
        WritePage(folder, page, 5);
        Assert.True(Run(plan, type));
    }

    /// <summary>
    /// Runs any restore plan through DatabaseRestoreWorker; backups go through the Run overload
    /// that takes a BackupType.
    /// </summary>
    private static bool Run(BackupPlan plan)
    {
        var engine = new DatabaseRestoreWorker(plan);
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }

    private static string Setup(out FileSystemConnection connection, out BackupDatabasePlan plan)
    {
        string folder = Path.Combine(Path.GetTempPath(), "sql-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(folder, "servers", "SQL1"));
        File.WriteAllBytes(Path.Combine(folder, "servers", "SQL1", "sales.mdf"), new byte[20000]);
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.SqlServerFolder = Path.Combine(folder, "servers");
        EngineSettings.Instance.MSSQLLocalFolder = Path.Combine(folder, "staging");
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        plan = new BackupDatabasePlan { ID = Guid.NewGuid(), Name = "Sql", ConnectionID = connection.ID.ToString(), InstanceName = "SQL1", DatabaseSelectionType = DatabaseSelectionType.SelectedDatabases };
        plan.Databases.Add("sales");
        // Points the static log file at the SQL plan's log.
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        return folder;
    }

    /// <summary>
    /// Writes one byte at offset page × 8192, so page 2 lands at 16384. OpenWrite does not
    /// truncate, so the rest of the 20000 bytes stay as they were.
    /// </summary>
    private static void WritePage(string folder, int page, byte value)
    {
        using (var stream = File.OpenWrite(Path.Combine(folder, "servers", "SQL1", "sales.mdf")))
        {
            stream.Position = page * 8192;
            stream.WriteByte(value);
        }
    }

    /// <summary>
    /// All file lengths under the folder at any depth, sorted ascending, so the asserts do not
    /// depend on file names or run order.
    /// </summary>
    private static long[] StoredSizes(string folder)
    {
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => new FileInfo(f).Length).OrderBy(l => l).ToArray();
    }

    private static bool Run(BackupDatabasePlan plan, BackupType type)
    {
        var engine = new SqlServerBackup(plan) { BackupType = type };
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }
}
