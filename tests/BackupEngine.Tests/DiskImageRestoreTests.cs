/*
 * Tests restoring a disk image backup as a virtual disk file, onto whole disks and single volumes,
 * as a boot check, and at file level for two backup points. BackUp builds a 16 MiB raw image with
 * an MBR and one NTFS partition holding docs\a.txt. It backs the image up through RunBackup and
 * returns a one-to-one restore plan of that disk. Tests then change the plan, the image or a
 * second disk made by Destination, and Run picks the engine from the plan's type and restore type.
 * The image path and folder are instance fields, which CloudRestoreTests also reads through its
 * own instance.
 */
using System;
using System.IO;
using System.Linq;
using DiscUtils;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils.Report;
using Xunit;

public class DiskImageRestoreTests
{
    /// <summary>
    /// One temp folder per instance holds the disks, settings, storage and restored output.
    /// </summary>
    internal readonly string folder = Path.Combine(Path.GetTempPath(), "diskrestore-" + Guid.NewGuid().ToString("N"));
    private FileSystemConnection connection;
    private BackupDiskImagePlan backup;
    internal string image;

    [Fact]
    public void RestoresTheDiskToAVirtualDiskFile()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        plan.DiskImageFileFormat = new VirtualDiskFileFormat("VHD", "dynamic", true);
        plan.VirtualImageFileName = "restored";
        Assert.True(Run(plan));
        // The first file in Destination is opened as the restored virtual disk.
        using (var restored = VirtualDisk.OpenDisk(Directory.GetFiles(plan.Destination)[0], FileAccess.Read))
        {
            AssertSameDisk(restored);
        }
    }

    [Fact]
    public void RestoresTheWholeDiskOntoAnotherDisk()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        // The whole source disk is restored onto disk1.img, which starts with an empty MBR.
        plan.RestoreDiskConfiguration[0].DestinationDiskId = Destination(false).GetDiskId();
        Assert.True(Run(plan));
        using (var restored = new DiscUtils.Raw.Disk(Path.Combine(folder, "disks", "disk1.img"), FileAccess.Read))
        {
            AssertSameDisk(restored);
        }
    }

    // The disk made again with two inactive volumes and backed up; the restore chooses the second, both are damaged (0xEE) before it.
    [Fact]
    public void RestoresTheChosenVolumeOntoItsDiskAndLeavesTheOtherVolume()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        File.WriteAllBytes(image, Enumerable.Repeat((byte)7, 16 * 1024 * 1024).ToArray());
        using (var disk = new DiscUtils.Raw.Disk(image, FileAccess.ReadWrite))
        {
            BiosPartitionTable table = BiosPartitionTable.Initialize(disk);
            table.Create(8 * 1024 * 1024, WellKnownPartitionType.WindowsNtfs, false);
            table.Create(4 * 1024 * 1024, WellKnownPartitionType.WindowsNtfs, false);
        }
        RunBackup();
        // The restore configuration is rebuilt from the repartitioned image, so its source volumes
        // are the two new partitions.
        plan.RestoreDiskConfiguration = RestoreDiskImagePlan.CreateOneToOneRestoreDisks(new[] { DiskImageDisk.Open(image, 0).GetDiskInfo() });
        var volumes = plan.RestoreDiskConfiguration[0].SourceDisk.Volumes;
        // Removing the first restore volume leaves only the second to restore.
        plan.RestoreDiskConfiguration[0].RestoreVolumes.RemoveAt(0);
        byte[] source = File.ReadAllBytes(image);
        // Keeps the bytes before the first volume and overwrites the rest with 0xEE; the int casts
        // hold because the image is 16 MiB.
        File.WriteAllBytes(image, source.Take((int)volumes[0].Offset).Concat(Enumerable.Repeat((byte)0xEE, source.Length - (int)volumes[0].Offset)).ToArray());
        Assert.True(Run(plan));
        byte[] restored = File.ReadAllBytes(image);
        // The first volume is still all 0xEE, so it was left alone; the second is back to its
        // backed-up bytes.
        Assert.True(restored.Skip((int)volumes[0].Offset).Take((int)volumes[0].Length).All(b => b == 0xEE));
        Assert.Equal(source.Skip((int)volumes[1].Offset).Take((int)volumes[1].Length), restored.Skip((int)volumes[1].Offset).Take((int)volumes[1].Length));
    }

    [Fact]
    public void RestoresTheVolumeOntoAVolumeOfAnotherDisk()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        plan.SpecificPartitions = true;
        DiskImageDisk destination = Destination(true);
        plan.RestoreDiskConfiguration[0].DestinationDiskId = destination.GetDiskId();
        // The first source volume is aimed at the single partition of disk1.img.
        plan.RestoreDiskConfiguration[0].RestoreVolumes[0].DestinationVolumeIdentity = destination.GetVolumes()[0].Identity;
        Assert.True(Run(plan));
        using (var restored = new DiscUtils.Raw.Disk(Path.Combine(folder, "disks", "disk1.img"), FileAccess.Read))
        using (var source = new DiscUtils.Raw.Disk(image, FileAccess.Read))
        {
            // Compares the source partition's length, SectorCount × 512, from the start of the
            // first partition on each disk.
            Assert.Equal(Bytes(source.Partitions[0].Open(), source.Partitions[0].SectorCount * 512), Bytes(restored.Partitions[0].Open(), source.Partitions[0].SectorCount * 512));
        }
    }

    [Fact]
    public void BootChecksTheRestoredDiskOnTheHostAndWritesTheReport()
    {
        var plan = BackUp<RestoreDiskImageTestPlan>();
        plan.DiskInfo = new[] { DiskImageDisk.Open(image, 0).GetDiskInfo() };
        plan.CheckTime = TimeSpan.FromSeconds(1);
        // A one-second check with a frame every 0.5 seconds gives the two PNG thumbnails counted
        // below.
        plan.FrameRate = TimeSpan.FromSeconds(0.5);
        EngineSettings.Instance.HyperVHostFolder = Path.Combine(folder, "host");
        EngineSettings.Instance.MemoryManagerTemporaryFolder = Path.Combine(folder, "tests");
        Assert.True(Run(plan));
        // The host folder is empty after the run, so the check's VM was removed.
        Assert.Empty(Directory.GetDirectories(EngineSettings.Instance.HyperVHostFolder));
        string test = Directory.GetDirectories(EngineSettings.Instance.MemoryManagerTemporaryFolder).Single();
        // Only the Thumbnails folder remains in the test's own folder.
        Assert.Equal(new[] { "Thumbnails" }, Directory.GetDirectories(test).Select(Path.GetFileName));
        Assert.Equal(2, Directory.GetFiles(Path.Combine(test, "Thumbnails"), "*.png").Length);
        // The guest started and its SSH service answered, which is reported as a success; the check, shorter than the boot
        // rule's 15 minutes and the SSH rule's 2, then reports a warning. Both are read back from the saved history.
        ErrorReporter.FlushHistory();
        var reports = ErrorReporter.GetHistory(plan.ID, OperationTypes.ConsistencyCheck, false, true, false, DateTime.MinValue, null);
        Assert.Contains(reports, r => r.ErrorType == OperationResult.Success);
        OperationReport report = reports.Single(r => r.ErrorType == OperationResult.Warning);
        // The warning row's single artifact resolves to an archive file that exists.
        Assert.True(File.Exists(EngineSettings.GetThumbnailsArchivePath(report.Artifacts.Single())));
        // A check that fails once the VM runs (here a file stands where the thumbnails archive folder goes) still stops and deletes the VM.
        Directory.Delete(Path.Combine(folder, "settings", "thumbnails"), true);
        File.WriteAllText(Path.Combine(folder, "settings", "thumbnails"), "");
        Assert.False(Run(plan));
        Assert.Empty(Directory.GetDirectories(EngineSettings.Instance.HyperVHostFolder));
    }

    [Fact]
    public void RestoresEachBackupPointFromItsChainOfChangedBlocks()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        // A restore point of now, taken before the second backup, selects the first backup point.
        plan.PointInTime = DateTime.Now;
        WriteFile(9, 9, 9);
        RunBackup();
        plan.DiskImageRestoreType = DiskImageRestoreTypeEnum.DIRECT_UPLOAD;
        // The item is the NTFS folder that holds a.txt.
        plan.Items.Add(new PlanItem(@"C:\docs"));
        Assert.True(Run(plan));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Restored(plan)));
        // A point a minute later selects the second backup, restored into a separate folder.
        plan.PointInTime = DateTime.Now.AddMinutes(1);
        plan.Destination = Path.Combine(folder, "latest");
        Assert.True(Run(plan));
        Assert.Equal(new byte[] { 9, 9, 9 }, File.ReadAllBytes(Restored(plan)));
    }

    // The folder under Destination follows the hidden path pattern (FE) that strips the item's start.
    private static string Restored(RestoreDiskImagePlan plan)
    {
        // Single() requires exactly one a.txt anywhere under Destination.
        return Directory.GetFiles(plan.Destination, "a.txt", SearchOption.AllDirectories).Single();
    }

    [Fact]
    public void RefusesToOverwriteTheDiskHoldingTheBootVolume()
    {
        var plan = BackUp<RestoreDiskImagePlan>();
        byte[] before = File.ReadAllBytes(image);
        // The one-to-one plan targets the source image itself; the run fails and every byte stays
        // as it was.
        Assert.False(Run(plan));
        Assert.Equal(before, File.ReadAllBytes(image));
    }

    // A second image disk of the source's size holding old bytes (0xEE, which the restore overwrites): an empty MBR, or one inactive partition.
    private DiskImageDisk Destination(bool withVolume)
    {
        string path = Path.Combine(folder, "disks", "disk1.img");
        File.WriteAllBytes(path, Enumerable.Repeat((byte)0xEE, 16 * 1024 * 1024).ToArray());
        using (var stream = File.Open(path, FileMode.Open))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
        {
            BiosPartitionTable table = BiosPartitionTable.Initialize(disk);
            if (withVolume)
            {
                table.Create(WellKnownPartitionType.WindowsNtfs, false);
            }
        }
        // Opened as disk index 1, beside the source image opened as 0.
        return DiskImageDisk.Open(path, 1);
    }

    private void AssertSameDisk(VirtualDisk restored)
    {
        using (var source = new DiscUtils.Raw.Disk(image, FileAccess.Read))
        {
            // Compares bytes up to the end of the first partition, FirstSector × 512 + SectorCount
            // × 512; bytes after it are not compared.
            Assert.Equal(Bytes(source.Content, source.Partitions[0].FirstSector * 512 + source.Partitions[0].SectorCount * 512), Bytes(restored.Content, source.Partitions[0].FirstSector * 512 + source.Partitions[0].SectorCount * 512));
        }
    }

    /// <summary>
    /// Reads exactly length bytes from position 0; ReadExactly throws EndOfStreamException if the
    /// stream ends sooner, so a short restore fails the test.
    /// </summary>
    internal static byte[] Bytes(Stream stream, long length)
    {
        var bytes = new byte[length];
        stream.Position = 0;
        stream.ReadExactly(bytes, 0, bytes.Length);
        return bytes;
    }

    // Makes an image disk with one NTFS volume holding a file, backs it up and returns a restore plan of it.
    internal T BackUp<T>() where T : RestoreDiskImagePlan, new()
    {
        string disks = Path.Combine(folder, "disks");
        Directory.CreateDirectory(disks);
        image = Path.Combine(disks, "disk0.img");
        using (var stream = File.Create(image))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
        {
            // One NTFS partition across the disk, formatted with the label "Data" and given a docs
            // folder.
            BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsNtfs);
            using (var ntfs = NtfsFileSystem.Format(disk.Partitions[0].Open(), "Data", Geometry.FromCapacity(disk.Capacity), disk.Partitions[0].FirstSector, disk.Partitions[0].SectorCount))
            {
                ntfs.CreateDirectory("docs");
            }
        }
        WriteFile(1, 2, 3);
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.DiskImagesFolder = disks;
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        // AllDisks with an empty DiskInfo array, differential upload and 64 KiB blocks; RunBackup
        // reuses this plan for every later backup of the same image.
        backup = new BackupDiskImagePlan { ID = Guid.NewGuid(), Name = "Disks", ConnectionID = connection.ID.ToString(), BackupVolumes = BackupDiskImagePlan.BackupVolumeMode.AllDisks, DiskInfo = new TorbeRo.Backup.DiskImage.data.DiskInfoCommunication[0], UseDifferentialUpload = true, BlockSize = 64 * 1024 };
        RunBackup();
        // A restore point a minute ahead so the backup just made falls before it.
        return new T { ID = Guid.NewGuid(), Name = "Disk restore", ConnectionID = connection.ID.ToString(), Destination = Path.Combine(folder, "restored"), PointInTime = DateTime.Now.AddMinutes(1),
            RestoreDiskConfiguration = RestoreDiskImagePlan.CreateOneToOneRestoreDisks(new[] { DiskImageDisk.Open(image, 0).GetDiskInfo() }) };
    }

    internal void RunBackup()
    {
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(backup);
        var task = new DiskImageBackupTask(backup);
        task.SetLicenseBypassed(true);
        Assert.True(task.Run());
    }

    /// <summary>
    /// Writes the given bytes as docs\a.txt on the image's first partition; FileMode.Create drops
    /// any older content first.
    /// </summary>
    internal void WriteFile(params byte[] content)
    {
        using (var disk = new DiscUtils.Raw.Disk(image, FileAccess.ReadWrite))
        using (var ntfs = new NtfsFileSystem(disk.Partitions[0].Open()))
        using (var file = ntfs.OpenFile(@"docs\a.txt", FileMode.Create))
        {
            file.Write(content, 0, content.Length);
        }
    }

    /// <summary>
    /// Test plans go to RestoreDiskImageTest, DIRECT_UPLOAD plans to the file-level restore, and
    /// every other plan to DiskImageRestoreTask.
    /// </summary>
    private static bool Run(RestoreDiskImagePlan plan)
    {
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        BackupRunner2 engine = plan is RestoreDiskImageTestPlan ? new RestoreDiskImageTest((RestoreDiskImageTestPlan)plan)
            : plan.DiskImageRestoreType == DiskImageRestoreTypeEnum.DIRECT_UPLOAD ? (BackupRunner2)new DiskImageFileLevelRestore(plan) : new DiskImageRestoreTask(plan);
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }
}
