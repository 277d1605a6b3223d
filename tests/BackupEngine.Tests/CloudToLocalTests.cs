/*
 * Tests copying a backup from one storage account into a local file-system account with
 * CloudToLocalPlanEngine. BackUp first stores a source folder of two files in the source account
 * with FileBackupWorker. The copy plan then names the source account by SourceConnectionID and the
 * destination by ConnectionID. The first test follows one plan over repeated runs: a first copy, a
 * run with nothing new, an encrypted version read with a wrong and then the right password, and
 * retention. Counts are read back from PlanStatus after each run.
 */
using System;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class CloudToLocalTests
{
    [Fact]
    public void CopiesTheBackupOfTheSourceAccountThenCountsUndecryptableFiles()
    {
        string source;
        FileSystemConnection destination;
        // The source account's root is a "cloud" subfolder, so its parent, passed to BackUp, holds
        // the source, settings and local destination beside it.
        var sourceAccount = new FileSystemConnection { RootPath = Path.Combine(Path.GetTempPath(), "cloudtolocal-" + Guid.NewGuid().ToString("N"), "cloud") };
        FileBackupWorker worker = BackUp(sourceAccount, Path.GetDirectoryName(sourceAccount.RootPath), out source, out destination);

        var plan = new BaseCloudBackupPlan
        {
            ID = Guid.NewGuid(), Name = "Copy", ConnectionID = destination.ID.ToString(), SourceConnectionID = sourceAccount.ID.ToString()
        };
        Assert.True(Run(plan));
        // Stored files sit under the account root at the source's full path; trimming the leading
        // '/' keeps Path.Combine from returning the rooted source path unchanged.
        string stored = Path.Combine(sourceAccount.RootPath, source.TrimStart('/'));
        string copied = Path.Combine(destination.RootPath, source.TrimStart('/'));
        // Both accounts must hold the same relative file list: the copy mirrors the stored layout
        // exactly.
        Assert.Equal(Relative(stored), Relative(copied));
        // Each stored file is a folder named after it that holds its versions, so a.txt's folder
        // has one version file whose text is "first".
        Assert.Equal("first", File.ReadAllText(Directory.GetFiles(Path.Combine(copied, "a.txt")).Single()));
        // Two uploads: a.txt and sub/b.txt.
        Assert.Equal(2, PlanStatus.Load(plan.ID).UploadedFileCount);
        Assert.Single(new HistoryComparer(destination, true, false).B().GetFile(Path.Combine(source, "a.txt").Replace('\\', '/')).Versions);

        // A second run copies nothing; a new encrypted version is not copied with a wrong password.
        Assert.True(Run(plan));
        Assert.Equal(0, PlanStatus.Load(plan.ID).UploadedFileCount);
        File.WriteAllText(Path.Combine(source, "a.txt"), "second");
        // The write time is moved a minute ahead so the next backup finds a.txt changed.
        File.SetLastWriteTimeUtc(Path.Combine(source, "a.txt"), DateTime.UtcNow.AddMinutes(1));
        var backup = (Plan)worker.Plan();
        // Encryption with password "right" is turned on through the worker's plan before its next
        // run.
        backup.UseEncryption = true;
        backup.EncryptionPassword = "right";
        Assert.True(worker.Run());
        plan.DecryptionPassword = "secret";
        // With "secret" the new encrypted version cannot be copied: the run returns false, ends in
        // Warning, and a.txt's folder at the destination still holds only the first version.
        Assert.False(Run(plan));
        Assert.Equal(ExecutionStatus.Warning, PlanStatus.Load(plan.ID).Mode);
        Assert.Single(Directory.GetFiles(Path.Combine(copied, "a.txt")));

        // With retention keeping one version, the version it purged is not copied again.
        plan.DecryptionPassword = "right";
        plan.RetentionNumberOfVersions = 1;
        // The first run copies the new version under a retention of one version; the second must
        // find nothing to upload or delete, so the purged first version is not brought back.
        Assert.True(Run(plan));
        Assert.True(Run(plan));
        Assert.Equal(0, PlanStatus.Load(plan.ID).UploadedFileCount + PlanStatus.Load(plan.ID).DeletedFileCount);
        Assert.Equal("second", File.ReadAllText(Directory.GetFiles(Path.Combine(copied, "a.txt")).Single()));
    }

    // A Glacier account as the source also starts the engine's poll of pending retrievals.
    [Fact]
    public void CopiesTheBackupOfAGlacierAccount()
    {
        string folder = Path.Combine(Path.GetTempPath(), "cloudtolocal-" + Guid.NewGuid().ToString("N")), source;
        FileSystemConnection destination;
        // The Glacier bucket "vault" is a folder under CloudStorageFolder, which BackUp sets to
        // this same folder.
        var glacier = new GlacierConnection { Bucket = "vault" };
        Directory.CreateDirectory(Path.Combine(folder, "vault"));
        BackUp(glacier, folder, out source, out destination);
        // The stored a.txt folder inside the vault holds exactly one version.
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "vault", source.TrimStart('/'), "a.txt")));

        Assert.True(Run(new BaseCloudBackupPlan { ID = Guid.NewGuid(), Name = "Copy", ConnectionID = destination.ID.ToString(), SourceConnectionID = glacier.ID.ToString() }));
        Assert.Equal("bee", File.ReadAllText(Directory.GetFiles(Path.Combine(destination.RootPath, source.TrimStart('/'), "sub", "b.txt")).Single()));
    }

    /// <summary>Backs up two files of a new source folder to the account, stored in the folder (a cloud account's buckets are there too).</summary>
    private static FileBackupWorker BackUp(BaseConnection sourceAccount, string folder, out string source, out FileSystemConnection destination)
    {
        source = Path.Combine(folder, "source");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "bee");
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.CloudStorageFolder = folder;
        // The new ID is what the copy plans later pass as SourceConnectionID.
        sourceAccount.ID = Guid.NewGuid();
        destination = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "local") };
        EngineSettings.Instance.Accounts.Add(sourceAccount);
        EngineSettings.Instance.Accounts.Add(destination);
        var backup = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = sourceAccount.ID.ToString() };
        backup.Items.Add(new PlanItem(source));
        var worker = new FileBackupWorker(backup);
        worker.SetLicenseBypassed(true);
        Assert.True(worker.Run());
        return worker;
    }

    private static bool Run(BaseCloudBackupPlan plan)
    {
        var engine = new CloudToLocalPlanEngine(plan);
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }

    /// <summary>
    /// Lists every file under the folder, at any depth, as a path relative to it and sorted, so two
    /// trees are compared by layout alone.
    /// </summary>
    private static string[] Relative(string folder)
    {
        return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length)).OrderBy(f => f).ToArray();
    }
}
