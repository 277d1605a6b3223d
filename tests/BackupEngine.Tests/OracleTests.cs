/*
 * Exercises the Oracle backup and restore engine against a data folder, oradata, that holds
 * system01.dbf and users01.dbf. The constructor points EngineSettings at a temp folder, registers
 * a connection for database ORCL on host db1, and builds one plan tagged nightly that the Backup
 * helper reuses. The tests change file contents between backups of different types. Stored then
 * counts how many versions each file has under storage/Oracle/ORCL. The restore test picks points
 * in time between backups and checks which contents come back.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class OracleTests
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "oracle-" + Guid.NewGuid().ToString("N"));
    private readonly OracleDatabaseConnection connection;
    private readonly OracleDatabaseBackupPlan plan;

    public OracleTests()
    {
        Directory.CreateDirectory(Path.Combine(folder, "oradata"));
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.OracleFolder = Path.Combine(folder, "oradata");
        connection = new OracleDatabaseConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage"), DatabaseName = "ORCL",
            DatabaseSettings = new OracleDatabaseSettings { Host = "db1", InstanceName = "ORCL" } };
        EngineSettings.Instance.Accounts.Add(connection);
        // Every backup in a test uses this one plan, so its versions and history records build up
        // across calls.
        plan = new OracleDatabaseBackupPlan { ID = Guid.NewGuid(), Name = "Oracle", ConnectionID = connection.ID.ToString(), BackupTag = "nightly" };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        Write("system01.dbf", "system 1");
        Write("users01.dbf", "users 1");
    }

    [Fact]
    public void BacksUpWithEachSwitchThenDeletesTheObsoleteSets()
    {
        // The chained assignment turns on both the plan's notification and SMTP use; the outbox
        // folder gets the message as a file.
        plan.Notification.SendNotification = EngineSettings.Instance.NotificationSettings.UseSMTPServer = true;
        EngineSettings.Instance.NotificationSettings.OutboxFolder = Path.Combine(folder, "outbox");
        Assert.True(Backup(OracleBackupType.FULL));
        Assert.Contains("Result: Success", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "outbox"))[0]));
        // One version per file after the FULL backup.
        Assert.Equal(new[] { 1, 1 }, Stored("system01.dbf", "users01.dbf"));
        Write("users01.dbf", "users 2");
        Assert.True(Backup(OracleBackupType.LV1));
        // LV1 adds a version only for users01, the file changed since FULL: {1, 1} becomes {1, 2}.
        Assert.Equal(new[] { 1, 2 }, Stored("system01.dbf", "users01.dbf"));
        Write("system01.dbf", "system 2");
        Assert.True(Backup(OracleBackupType.DIFFERENTIAL));
        // DIFFERENTIAL adds a version for both files: system01 goes 1 to 2 after its change, and
        // users01 goes 2 to 3 even though it has not changed since LV1.
        Assert.Equal(new[] { 2, 3 }, Stored("system01.dbf", "users01.dbf"));

        plan.UseServerRetentionPolicy = true;
        Assert.True(Backup(OracleBackupType.LV0_INCREMENTAL));
        // With the server retention policy, the LV0_INCREMENTAL run leaves one version of each
        // data file plus a backupset.xml; the three earlier sets are gone.
        Assert.Equal(new[] { 1, 1, 1 }, Stored("system01.dbf", "users01.dbf", "backupset.xml"));
        Assert.Equal(new[] { "/Oracle/ORCL/backupset.xml", "/Oracle/ORCL/system01.dbf", "/Oracle/ORCL/users01.dbf" },
            new HistoryComparer(connection, true, false).B().GetFiles().Select(f => f.HistoryPath));
        // This opens the SQLite database the engine keeps for this connection. The expected string
        // lists all four backup types for ORCL, db1 and nightly, including those whose files were
        // deleted.
        using (var db = new SQLiteConnection("Data Source=" + SqliteDatabaseAccessor.GetDatabaseUtil(connection, false).Path))
        using (var command = new SQLiteCommand("SELECT group_concat(type) FROM database_backups WHERE name = 'ORCL' AND host = 'db1' AND tag = 'nightly'", db))
        {
            db.Open();
            Assert.Equal("FULL,LV1,DIFFERENTIAL,LV0_INCREMENTAL", command.ExecuteScalar());
        }
    }

    [Fact]
    public void RestoresTheBaseBackupOrRecoversToThePointInTime()
    {
        Assert.True(Backup(OracleBackupType.FULL));
        Write("users01.dbf", "users 2");
        Assert.True(Backup(OracleBackupType.LV1));
        // Taken after the first LV1 and before users01 and system01 change again.
        DateTime between = DateTime.Now;
        Write("users01.dbf", "users 3");
        Write("system01.dbf", "system 3");
        Assert.True(Backup(OracleBackupType.LV1));
        // users01 is removed so that only a restore can bring it back.
        File.Delete(Path.Combine(folder, "oradata", "users01.dbf"));

        // Recovery to the middle point yields the state after the first LV1: users01 at "users 2",
        // system01 still at "system 1".
        Assert.True(Restore(RestoreType.Recovery, between));
        Assert.Equal("users 2", File.ReadAllText(Path.Combine(folder, "oradata", "users01.dbf")));
        Assert.Equal("system 1", File.ReadAllText(Path.Combine(folder, "oradata", "system01.dbf")));
        // Restore brings back the base FULL backup even at the current time, so users01 returns to
        // "users 1".
        Assert.True(Restore(RestoreType.Restore, DateTime.Now));
        Assert.Equal("users 1", File.ReadAllText(Path.Combine(folder, "oradata", "users01.dbf")));
        // A day before the middle point comes before the first backup, so there is nothing to
        // recover and the run fails.
        Assert.False(Restore(RestoreType.Recovery, between.AddDays(-1)));
    }

    private bool Backup(OracleBackupType type)
    {
        var engine = new OracleDatabaseBackup(plan) { BackupType = type };
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }

    private bool Restore(RestoreType type, DateTime pointInTime)
    {
        var restore = new OracleRmanPlan { ID = Guid.NewGuid(), Name = "Oracle restore", ConnectionID = connection.ID.ToString(), RestoreType = type, PointInTime = pointInTime };
        var task = new OracleRestoreTask(restore);
        task.SetLicenseBypassed(true);
        return task.Run();
    }

    private void Write(string name, string text)
    {
        File.WriteAllText(Path.Combine(folder, "oradata", name), text);
    }

    private int[] Stored(params string[] names)
    {
        // A file with no storage folder counts 0 versions.
        return names.Select(n => Path.Combine(folder, "storage", "Oracle", "ORCL", n)).Select(p => Directory.Exists(p) ? Directory.GetFiles(p).Length : 0).ToArray();
    }
}
