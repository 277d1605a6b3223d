/*
 * Runs a system-image backup of a temporary image folder, with a disk file and a Catalog
 * subfolder, into a file-system storage account, then restores it and compares the contents. The
 * engine's shared settings singleton is pointed at the source folder and account before any task
 * is built.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class SystemImageTests
{
    [Fact]
    public void UploadsTheImageFolderWithItsMetadataThenRestoresIt()
    {
        // The GUID in "N" form gives each run its own folder, so runs never share storage.
        string folder = Path.Combine(Path.GetTempPath(), "sysimage-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(folder, "image");
        string storage = Path.Combine(folder, "storage");
        Directory.CreateDirectory(Path.Combine(source, "Catalog"));
        File.WriteAllText(Path.Combine(source, "disk.vhdx"), "disk bytes");
        File.WriteAllText(Path.Combine(source, "Catalog", "BackupGlobalCatalog"), "catalog");
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.SystemImageSourceFolder = source;
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = storage };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new BackupSystemImagePlan { ID = Guid.NewGuid(), Name = "Image", ConnectionID = connection.ID.ToString(), TargetPath = Path.Combine(folder, "target") };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        var task = new SystemImageBackupTask(plan);
        task.SetLicenseBypassed(true);
        Assert.True(task.Run());
        // A second run while the first still holds the single-instance mutex is refused; disposing it must not throw.
        var second = new SystemImageBackupTask(plan);
        second.SetLicenseBypassed(true);
        Exception refused = null;
        // A separate thread is used because a mutex the calling thread already holds can be
        // acquired again by it, which would hide the refusal; failures are caught and checked
        // after Join.
        var other = new Thread(() => { try { Assert.False(second.Run()); second.Dispose(); } catch (Exception e) { refused = e; } });
        other.Start();
        other.Join();
        Assert.Null(refused);
        // The first task is disposed only now, so it holds the mutex throughout the second run.
        task.Dispose();

        string[] stored = Directory.GetFiles(storage, "*", SearchOption.AllDirectories);
        Assert.Contains(stored, f => File.ReadAllText(f) == "disk bytes");
        Assert.Contains(stored, f => File.ReadAllText(f) == "catalog");
        // The metadata file is found by holding both the type name and the disk file name.
        Assert.Contains(stored, f => File.ReadAllText(f).Contains("SystemImageBackupData") && File.ReadAllText(f).Contains("disk.vhdx"));
        Assert.Contains(new HistoryComparer(connection, true, false).B().GetFiles(), f => f.HistoryPath.EndsWith("/disk.vhdx"));

        string restored = Path.Combine(folder, "restored");
        // A point in time one minute ahead ensures the backup just made falls before it.
        var restore = new RestorePlan { ID = Guid.NewGuid(), Name = "Image restore", ConnectionID = connection.ID.ToString(), Destination = restored,
            RestorePlanType = RestorePlanType.WindowsImage, PointInTime = DateTime.Now.AddMinutes(1) };
        var executor = new RestoreExecutor(restore);
        executor.SetLicenseBypassed(true);
        Assert.True(executor.Run());
        // Sorting makes the check order-independent, and exactly two files means the metadata is
        // not restored as a file.
        Assert.Equal(new[] { "catalog", "disk bytes" }, Directory.GetFiles(restored, "*", SearchOption.AllDirectories)
            .Select(File.ReadAllText).OrderBy(t => t));
        // The restored catalog must keep its Catalog parent folder.
        Assert.Equal("Catalog", Path.GetFileName(Path.GetDirectoryName(Directory.GetFiles(restored, "BackupGlobalCatalog", SearchOption.AllDirectories)[0])));
    }
}
