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
using Xunit;

public class DiskImageRestoreTests
{
    internal readonly string folder = Path.Combine(Path.GetTempPath(), "diskrestore-" + Guid.NewGuid().ToString("N"));
    private FileSystemConnection connection;
    internal string image;

    [Fact]
    public void RestoresTheDiskToAVirtualDiskFile()
    {
        RestoreDiskImagePlan plan = BackUp();
        plan.DiskImageFileFormat = new VirtualDiskFileFormat("VHD", "dynamic", true);
        plan.VirtualImageFileName = "restored";
        Assert.True(Run(plan));
        using (var restored = VirtualDisk.OpenDisk(Directory.GetFiles(plan.Destination)[0], FileAccess.Read))
        {
            AssertSameDisk(restored);
        }
    }

    [Fact]
    public void RestoresTheWholeDiskOntoAnotherDisk()
    {
        RestoreDiskImagePlan plan = BackUp();
        plan.RestoreDiskConfiguration[0].DestinationDiskId = Destination(false).GetDiskId();
        Assert.True(Run(plan));
        using (var restored = new DiscUtils.Raw.Disk(Path.Combine(folder, "disks", "disk1.img"), FileAccess.Read))
        {
            AssertSameDisk(restored);
        }
    }

    [Fact]
    public void RestoresTheVolumeOntoAVolumeOfAnotherDisk()
    {
        RestoreDiskImagePlan plan = BackUp();
        plan.SpecificPartitions = true;
        DiskImageDisk destination = Destination(true);
        plan.RestoreDiskConfiguration[0].DestinationDiskId = destination.GetDiskId();
        plan.RestoreDiskConfiguration[0].RestoreVolumes[0].DestinationVolumeIdentity = destination.GetVolumes()[0].Identity;
        Assert.True(Run(plan));
        using (var restored = new DiscUtils.Raw.Disk(Path.Combine(folder, "disks", "disk1.img"), FileAccess.Read))
        using (var source = new DiscUtils.Raw.Disk(image, FileAccess.Read))
        {
            Assert.Equal(Bytes(source.Partitions[0].Open(), source.Partitions[0].SectorCount * 512), Bytes(restored.Partitions[0].Open(), source.Partitions[0].SectorCount * 512));
        }
    }

    [Fact]
    public void RestoresChosenPathsOutOfTheVolumeFileSystem()
    {
        RestoreDiskImagePlan plan = BackUp();
        plan.DiskImageRestoreType = DiskImageRestoreTypeEnum.DIRECT_UPLOAD;
        plan.Items.Add(new PlanItem(@"C:\docs"));
        Assert.True(Run(plan));
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(plan.Destination, "docs", "a.txt")));
    }

    // A second image disk of the source's size: an empty MBR, or one inactive partition.
    private DiskImageDisk Destination(bool withVolume)
    {
        string path = Path.Combine(folder, "disks", "disk1.img");
        using (var stream = File.Create(path))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
        {
            BiosPartitionTable table = BiosPartitionTable.Initialize(disk);
            if (withVolume)
            {
                table.Create(WellKnownPartitionType.WindowsNtfs, false);
            }
        }
        return DiskImageDisk.Open(path, 1);
    }

    private void AssertSameDisk(VirtualDisk restored)
    {
        using (var source = new DiscUtils.Raw.Disk(image, FileAccess.Read))
        {
            Assert.Equal(Bytes(source.Content, source.Partitions[0].FirstSector * 512 + source.Partitions[0].SectorCount * 512), Bytes(restored.Content, source.Partitions[0].FirstSector * 512 + source.Partitions[0].SectorCount * 512));
        }
    }

    internal static byte[] Bytes(Stream stream, long length)
    {
        var bytes = new byte[length];
        stream.Position = 0;
        stream.ReadExactly(bytes, 0, bytes.Length);
        return bytes;
    }

    // Makes an image disk with one NTFS volume holding a file, backs it up and returns a restore plan of it.
    internal RestoreDiskImagePlan BackUp()
    {
        string disks = Path.Combine(folder, "disks");
        Directory.CreateDirectory(disks);
        image = Path.Combine(disks, "disk0.img");
        using (var stream = File.Create(image))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
        {
            BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsNtfs);
            using (var ntfs = NtfsFileSystem.Format(disk.Partitions[0].Open(), "Data", Geometry.FromCapacity(disk.Capacity), disk.Partitions[0].FirstSector, disk.Partitions[0].SectorCount))
            {
                ntfs.CreateDirectory("docs");
                using (var file = ntfs.OpenFile(@"docs\a.txt", FileMode.Create))
                {
                    file.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
            }
        }
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.DiskImagesFolder = disks;
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        var backup = new BackupDiskImagePlan { ID = Guid.NewGuid(), Name = "Disks", ConnectionID = connection.ID.ToString(), BackupVolumes = BackupDiskImagePlan.BackupVolumeMode.AllDisks, DiskInfo = new TorbeRo.Backup.DiskImage.data.DiskInfoCommunication[0], UseDifferentialUpload = true, BlockSize = 64 * 1024 };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(backup);
        var task = new DiskImageBackupTask(backup);
        task.SetLicenseBypassed(true);
        Assert.True(task.Run2());
        return new RestoreDiskImagePlan { ID = Guid.NewGuid(), Name = "Disk restore", ConnectionID = connection.ID.ToString(), Destination = Path.Combine(folder, "restored"), PointInTime = DateTime.Now.AddMinutes(1),
            RestoreDiskConfiguration = RestoreDiskImagePlan.CreateOneToOneRestoreDisks(new[] { DiskImageDisk.Open(image, 0).GetDiskInfo() }) };
    }

    private static bool Run(RestoreDiskImagePlan plan)
    {
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        BackupRunner2 engine = plan.DiskImageRestoreType == DiskImageRestoreTypeEnum.DIRECT_UPLOAD ? (BackupRunner2)new DiskImageRestore2(plan) : new DiskImageRestoreTask(plan);
        engine.SetLicenseBypassed(true);
        return engine.Run2();
    }
}
