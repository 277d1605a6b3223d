/*
 * Exercises file backup and restore end to end. Setup creates a temp source folder with a sub
 * folder, registers an account (a local folder unless another is given) and a file plan over the
 * source. Backup runs that plan. RestorePlan builds a restore aimed at the destination, and Stored
 * and Restored map a source path to its folder of stored versions and to its restored location.
 * The tests back up, change or move stored files, then run restores through Run and check the
 * restored files, the saved PlanStatus and the notification report.
 */
using System;
using System.IO;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using Xunit;

public class RestoreTests
{
    [Fact]
    public void RestoresTheLatestVersionsThenRestartFetchesAgainWhatFailed()
    {
        var s = new Setup();
        File.WriteAllText(Path.Combine(s.Source, "a.txt"), "first");
        File.WriteAllText(Path.Combine(s.Source, "sub", "b.txt"), "bee");
        Assert.True(s.Backup());
        File.WriteAllText(Path.Combine(s.Source, "a.txt"), "second");
        File.SetLastWriteTimeUtc(Path.Combine(s.Source, "a.txt"), DateTime.UtcNow.AddMinutes(1));
        Assert.True(s.Backup());

        RestorePlan restore = s.RestorePlan();
        restore.Items.Add(new PlanItem(s.Source));
        restore.Notification.SendNotification = true;
        EngineSettings.Instance.NotificationSettings.UseSMTPServer = true;
        EngineSettings.Instance.NotificationSettings.OutboxFolder = Path.Combine(s.Destination, "..", "outbox");
        Assert.True(Run(restore, false));
        Assert.Equal("second", File.ReadAllText(s.Restored("a.txt")));
        Assert.Equal("bee", File.ReadAllText(s.Restored("sub", "b.txt")));
        Assert.Equal(File.GetLastWriteTimeUtc(Path.Combine(s.Source, "a.txt")), File.GetLastWriteTimeUtc(s.Restored("a.txt")));
        PlanStatus status = PlanStatus.Load(restore.ID);
        // Two files, 9 bytes: "second" (6) plus "bee" (3).
        Assert.Equal(2, status.TotalUploadedFileCount);
        Assert.Equal(9, status.TotalUploadedFileSize);
        Assert.Equal(0, status.TotalFailedFileCount);
        string report = File.ReadAllText(Directory.GetFiles(Path.Combine(s.Destination, "..", "outbox"))[0]);
        // The trailing newline keeps "2" from matching the start of a larger count.
        Assert.Contains("FilesCopied: 2" + Environment.NewLine, report);
        Assert.Contains("DataCopied: 9" + Environment.NewLine, report);

        // Moving b.txt's only stored version aside and clearing the destination makes the next
        // restore fail for that file alone.
        string stored = Directory.GetFiles(s.Stored("sub", "b.txt"))[0];
        File.Move(stored, stored + ".away");
        Directory.Delete(s.Destination, true);
        Assert.False(Run(restore, false));
        Assert.Equal("second", File.ReadAllText(s.Restored("a.txt")));
        Assert.False(File.Exists(s.Restored("sub", "b.txt")));
        // a.txt was still restored; only b.txt is counted as failed.
        Assert.Equal(1, PlanStatus.Load(restore.ID).TotalFailedFileCount);

        // The version is put back and the restored a.txt removed, so the restart run shows what it
        // fetches again: b.txt only, not a.txt.
        File.Move(stored + ".away", stored);
        File.Delete(s.Restored("a.txt"));
        Assert.True(Run(restore, true));
        Assert.Equal("bee", File.ReadAllText(s.Restored("sub", "b.txt")));
        Assert.False(File.Exists(s.Restored("a.txt")));
    }

    [Fact]
    public void RestoresTheVersionOfAPointInTime()
    {
        var s = new Setup();
        string file = Path.Combine(s.Source, "a.txt");
        File.WriteAllText(file, "old");
        // Fixed modify dates in 2020 and 2021 tell the two versions apart.
        File.SetLastWriteTimeUtc(file, new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        Assert.True(s.Backup());
        File.WriteAllText(file, "new");
        File.SetLastWriteTimeUtc(file, new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));
        Assert.True(s.Backup());

        RestorePlan restore = s.RestorePlan();
        restore.Items.Add(new PlanItem(file));
        restore.RestoreFromPointInTime = true;
        // Mid-2020 falls between the two versions, so the "old" version is chosen; the point is
        // given in local time.
        restore.PointInTime = new DateTime(2020, 6, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
        Assert.True(Run(restore, false));
        Assert.Equal("old", File.ReadAllText(s.Restored("a.txt")));
        // Mid-2019 comes before any version, so nothing can be restored and the status mode is
        // Error.
        restore.PointInTime = new DateTime(2019, 6, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime();
        Assert.False(Run(restore, false));
        Assert.Equal(ExecutionStatus.Error, PlanStatus.Load(restore.ID).Mode);

        RestorePlan version = s.RestorePlan();
        // A version is chosen by its source path and modify date.
        version.Versions.Add(new RestoreVersionItem { Path = file, ModifyDate = new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc) });
        Assert.True(Run(version, false));
        Assert.Equal("new", File.ReadAllText(s.Restored("a.txt")));

        // SkipExistingFiles leaves the local file as it is and counts the skip; this run's result
        // is not checked.
        File.WriteAllText(s.Restored("a.txt"), "local");
        version.SkipExistingFiles = true;
        Run(version, false);
        Assert.Equal("local", File.ReadAllText(s.Restored("a.txt")));
        Assert.Equal(1, PlanStatus.Load(version.ID).ExistingFilesSkipCount);
    }

    [Fact]
    public void RestoresWhatAnArchivePlanStored()
    {
        var s = new Setup(archive: true);
        File.WriteAllText(Path.Combine(s.Source, "sub", "b.txt"), "bee");
        Assert.True(s.Backup());
        File.WriteAllText(Path.Combine(s.Source, "a.txt"), "second");
        Assert.True(s.Backup());
        // An archive plan does not store sub/b.txt under the source's path in storage, yet the
        // restore below still brings back both files.
        Assert.False(Directory.Exists(s.Stored("sub")));

        RestorePlan restore = s.RestorePlan();
        restore.Items.Add(new PlanItem(s.Source));
        Assert.True(Run(restore, false));
        Assert.Equal("second", File.ReadAllText(s.Restored("a.txt")));
        Assert.Equal("bee", File.ReadAllText(s.Restored("sub", "b.txt")));
    }

    [Fact]
    public void RestoresWhatABackupStoredOnAnS3Account()
    {
        var s = new Setup(new S3Connection { Bucket = "storage" });
        File.WriteAllText(Path.Combine(s.Source, "sub", "b.txt"), "bee");
        // The bucket's folder does not exist yet, so the first backup fails with NoBucketError;
        // creating storage under the temp folder lets the second succeed.
        Assert.False(s.Backup());
        Assert.IsType<NoBucketError>(PlanStatus.Load(s.Plan.ID).Error);
        Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(s.Source), "storage"));
        Assert.True(s.Backup());
        Assert.Single(Directory.GetFiles(s.Stored("sub", "b.txt")));

        RestorePlan restore = s.RestorePlan();
        restore.Items.Add(new PlanItem(s.Source));
        Assert.True(Run(restore, false));
        Assert.Equal("bee", File.ReadAllText(s.Restored("sub", "b.txt")));
    }

    [Fact]
    public void AVersionNotInStorageFailsTheRestore()
    {
        var s = new Setup();
        File.WriteAllText(Path.Combine(s.Source, "a.txt"), "new");
        Assert.True(s.Backup());

        RestorePlan version = s.RestorePlan();
        version.Versions.Add(new RestoreVersionItem { Path = Path.Combine(s.Source, "gone.txt"), ModifyDate = DateTime.UtcNow });
        Assert.False(Run(version, false));
        Assert.Equal(ExecutionStatus.Error, PlanStatus.Load(version.ID).Mode);
    }

    [Fact]
    public void RestoresAnEncryptedCompressedBackupWithItsPasswordAndRefusesAWrongOne()
    {
        var s = new Setup();
        s.Plan.UseEncryption = s.Plan.UseCompression = true;
        s.Plan.EncryptionPassword = "right";
        File.WriteAllText(Path.Combine(s.Source, "a.txt"), "secret text, secret text");
        Assert.True(s.Backup());
        // With encryption and compression the stored version no longer contains the plain text.
        Assert.DoesNotContain("secret", File.ReadAllText(Directory.GetFiles(s.Stored("a.txt"))[0]));

        RestorePlan restore = s.RestorePlan();
        restore.Items.Add(new PlanItem(s.Source));
        restore.EncryptionPassword = "wrong";
        Assert.False(Run(restore, false));
        // The error message starts with the invalid-password resource text, and nothing is written
        // to the destination.
        Assert.StartsWith(Resources.strInvalidDecryptionPassword, PlanStatus.Load(restore.ID).Error.Message);
        Assert.False(File.Exists(s.Restored("a.txt")));
        restore.EncryptionPassword = "right";
        Assert.True(Run(restore, false));
        Assert.Equal("secret text, secret text", File.ReadAllText(s.Restored("a.txt")));

        // A plain plan backing up that stored version restores its bytes as they are.
        var plain = new Setup();
        // The encrypted stored file becomes the source of a second plan with no encryption.
        File.Copy(Directory.GetFiles(s.Stored("a.txt"))[0], Path.Combine(plain.Source, "a.txt"));
        Assert.True(plain.Backup());
        RestorePlan copy = plain.RestorePlan();
        copy.Items.Add(new PlanItem(plain.Source));
        Assert.True(Run(copy, false));
        // That plan hands back the encrypted bytes unchanged, since it has no password to apply.
        Assert.Equal(File.ReadAllBytes(Path.Combine(plain.Source, "a.txt")), File.ReadAllBytes(plain.Restored("a.txt")));
    }

    private static bool Run(RestorePlan plan, bool restartFailed)
    {
        var executor = new RestoreExecutor(plan);
        executor.SetLicenseBypassed(true);
        // Passes the restart flag, which the first test sets on its last run to fetch only what
        // failed before.
        executor.SetStartDeferred(restartFailed);
        return executor.Run();
    }

    private class Setup
    {
        public readonly string Source;
        public readonly string Destination;
        private readonly string storage;
        private readonly BaseConnection connection;
        public readonly Plan Plan;

        /// <summary>The account is a local folder, or the given cloud account whose bucket "storage" is the same folder.</summary>
        public Setup(BaseConnection account = null, bool archive = false)
        {
            string folder = Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N"));
            Source = Path.Combine(folder, "source");
            Destination = Path.Combine(folder, "restored");
            Directory.CreateDirectory(Path.Combine(Source, "sub"));
            EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
            storage = Path.Combine(folder, "storage");
            // Cloud storage is rooted at the temp folder, so an S3 bucket named "storage" is the
            // same folder a local account would use.
            EngineSettings.Instance.CloudStorageFolder = folder;
            connection = account ?? new FileSystemConnection { RootPath = storage };
            // The ID is set after the account is chosen, so a given account also gets a fresh one.
            connection.ID = Guid.NewGuid();
            EngineSettings.Instance.Accounts.Add(connection);
            // Every Setup backs up the whole source folder.
            Plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString(), IsArchive = archive };
            Plan.Items.Add(new PlanItem(Source));
            TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(Plan);
        }

        public bool Backup()
        {
            var worker = new FileBackupWorker(Plan);
            worker.SetLicenseBypassed(true);
            return worker.Run();
        }

        public RestorePlan RestorePlan()
        {
            return new RestorePlan { ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), Destination = Destination };
        }

        /// <summary>The folder holding a source file's stored versions.</summary>
        public string Stored(params string[] parts)
        {
            // Path.Combine drops everything before a rooted argument, so the leading '/' of the
            // full source path is trimmed to nest it under storage: storage plus
            // "/tmp/restore-x/source/a.txt" becomes storage/tmp/restore-x/source/a.txt.
            return Path.Combine(storage, Path.Combine(Source, Path.Combine(parts)).TrimStart('/'));
        }

        /// <summary>Where a source file is restored: its full path under the destination.</summary>
        public string Restored(params string[] parts)
        {
            // The same trimming nests the full source path under the destination.
            return Path.Combine(Destination, Path.Combine(Source, Path.Combine(parts)).TrimStart('/'));
        }
    }
}
