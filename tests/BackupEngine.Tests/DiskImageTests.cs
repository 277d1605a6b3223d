/*
 * Drives the disk-image backup end to end against raw image files built with DiscUtils in a
 * per-test temporary folder. The engine reads these files as disks through
 * EngineSettings.DiskImagesFolder and writes to a FileSystemConnection root in the same folder.
 * Each test formats its images, points the engine's settings, account and log at its own folder,
 * and runs DiskImageBackupTask through Run. It then inspects the storage tree directly.
 * StoredBlocks reads the block layout of a stored version so the tests can count how many blocks a
 * differential run wrote.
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
using TorbeRo.Backup.Engine.Utils;
using Xunit;

public class DiskImageTests
{
    [Fact]
    public void BacksUpTheMbrVolumeAndSectorMapThenOnlyTheChangedBlocks()
    {
        // Each run gets a fresh folder named by a new GUID, so the settings, disks and storage of
        // earlier runs stay out of this one.
        string folder = Path.Combine(Path.GetTempPath(), "diskimage-" + Guid.NewGuid().ToString("N"));
        string disks = Path.Combine(folder, "disks");
        string storage = Path.Combine(folder, "storage");
        Directory.CreateDirectory(disks);
        string image = Path.Combine(disks, "disk0.img");
        using (var stream = File.Create(image))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
        {
            // Initialize with a partition type lays out a single partition over the disk, which
            // the later lines address as Partitions[0].
            BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsNtfs);
            using (var ntfs = NtfsFileSystem.Format(disk.Partitions[0].Open(), "Data", Geometry.FromCapacity(disk.Capacity), disk.Partitions[0].FirstSector, disk.Partitions[0].SectorCount))
            using (var file = ntfs.OpenFile("a.txt", FileMode.Create))
            {
                // Three bytes in a.txt give the volume a file whose content the second run changes
                // in place.
                file.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
        }
        // The settings are pointed at this test's folder before Instance is used, and
        // DiskImagesFolder makes the images in disks/ the disks the engine sees.
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.DiskImagesFolder = disks;
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = storage };
        EngineSettings.Instance.Accounts.Add(connection);
        // AllDisks with an empty DiskInfo array still finds disk0.img, as the next asserts show;
        // differential upload and 64 KB blocks are what StoredBlocks assumes when it reads a
        // version.
        var plan = new BackupDiskImagePlan { ID = Guid.NewGuid(), Name = "Disks", ConnectionID = connection.ID.ToString(), BackupVolumes = BackupDiskImagePlan.BackupVolumeMode.AllDisks, DiskInfo = new TorbeRo.Backup.DiskImage.data.DiskInfoCommunication[0], UseDifferentialUpload = true, BlockSize = 64 * 1024 };
        // The engine's log goes to the file named for this plan.
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        Assert.True(Run(plan));
        // DiskImageBackupData.xml is a folder in storage whose files are versions; the first holds
        // the disk description, which names the image file.
        Assert.Contains("disk0.img", File.ReadAllText(Directory.GetFiles(Path.Combine(storage, "DiskImageBackupData.xml"))[0]));
        // The layout checked is DiskImage/<one folder>/<volume>.NTFS; historyPath is that folder
        // relative to the storage root with forward slashes, the form GetFile looks up.
        string volume = Directory.GetDirectories(Directory.GetDirectories(Path.Combine(storage, "DiskImage"))[0], "*.NTFS")[0];
        string historyPath = volume.Substring(storage.Length + 1).Replace('\\', '/');
        // The first run has no earlier version to diff against, so its stored version is expected
        // to hold 256 blocks.
        Assert.Equal(256, StoredBlocks(volume));

        using (var disk = new DiscUtils.Raw.Disk(image, FileAccess.ReadWrite))
        using (var ntfs = new NtfsFileSystem(disk.Partitions[0].Open()))
        using (var file = ntfs.OpenFile("a.txt", FileMode.Open))
        {
            // Overwriting the same three bytes changes only a few blocks of the partition.
            file.Write(new byte[] { 9, 9, 9 }, 0, 3);
        }
        Assert.True(Run(plan));
        // The second version lists only the changed blocks: at least one and at most 16 of 64 KB
        // each.
        Assert.InRange(StoredBlocks(volume), 1, 16);
        // The mbr folder sits beside the volume folder; nothing in the MBR changed, so its newest
        // version holds no blocks.
        Assert.Equal(0, StoredBlocks(Path.Combine(Path.GetDirectoryName(volume), "mbr")));

        // HistoryComparer reads the stored history back; the volume has one version per run so
        // far.
        var history = new HistoryComparer(connection, true, false).B().GetFile(historyPath).Versions;
        Assert.Equal(2, history.Count);
        using (var restored = new MemoryStream())
        using (var disk = new DiscUtils.Raw.Disk(image, FileAccess.Read))
        using (var source = new MemoryStream())
        {
            // Restoring history[1] rebuilds the second version from the list of versions into
            // restored, which must match the live partition byte for byte.
            BlockLevelVersionItem.Restore(connection, history, history[1], restored);
            disk.Partitions[0].Open().CopyTo(source);
            Assert.True(source.ToArray().SequenceEqual(restored.ToArray()));
        }

        // A full run after the password changed stores all blocks anew without opening the previous version.
        plan.UseEncryption = true;
        plan.EncryptionPassword = "old";
        Assert.True(Run(plan));
        plan.EncryptionPassword = "new";
        Assert.True(Run(plan, full: true));
    }

    // The system-disk mode keeps the active partition only; the chosen-volumes mode keeps the plan's enabled volumes only;
    // the stored description enables just those. A blank disk (no partition table) in the folder is no volume.
    [Theory]
    [InlineData(BackupDiskImagePlan.BackupVolumeMode.SystemDisk, "p32256.Unknown")]
    [InlineData(BackupDiskImagePlan.BackupVolumeMode.SelectedVolumes, "p4096512.Unknown")]
    public void StoresOnlyTheChosenVolumes(BackupDiskImagePlan.BackupVolumeMode mode, string stored)
    {
        string folder = Path.Combine(Path.GetTempPath(), "diskimage-" + Guid.NewGuid().ToString("N"));
        string disks = Path.Combine(folder, "disks"), storage = Path.Combine(folder, "storage");
        Directory.CreateDirectory(disks);
        string image = Path.Combine(disks, "disk0.img");
        using (var stream = File.Create(image))
        using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 8 * 1024 * 1024))
        {
            // Two primary partitions are created by sector, the first marked active. Neither is
            // formatted, and the expected folder names end in .Unknown.
            var table = BiosPartitionTable.Initialize(disk);
            table.CreatePrimaryBySector(63, 8000, BiosPartitionTypes.Ntfs, true);
            table.CreatePrimaryBySector(8001, 16000, BiosPartitionTypes.Ntfs, false);
        }
        File.WriteAllBytes(Path.Combine(disks, "disk1.img"), new byte[1024 * 1024]);
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.DiskImagesFolder = disks;
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = storage };
        EngineSettings.Instance.Accounts.Add(connection);
        // The description comes from the engine's own reader; only the first volume is disabled,
        // so the enabled set is the second partition alone.
        var info = DiskImageDisk.Open(image, 0).GetDiskInfo();
        info.Volumes[0].Enabled = false;
        var plan = new BackupDiskImagePlan { ID = Guid.NewGuid(), Name = "Disks", ConnectionID = connection.ID.ToString(), BackupVolumes = mode, DiskInfo = new[] { info }, BlockSize = 64 * 1024 };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        Assert.True(Run(plan));
        var volumes = Directory.GetDirectories(Directory.GetDirectories(Path.Combine(storage, "DiskImage"))[0], "p*");
        // Exactly one volume folder starting with p is expected under the disk's folder.
        Assert.Equal(new[] { stored }, volumes.Select(Path.GetFileName));
        var description = SerializeHelper<DiskImageBackupData>.FromText(File.ReadAllText(Directory.GetFiles(Path.Combine(storage, "DiskImageBackupData.xml"))[0]));
        // The stored description must enable exactly the volume that was stored; Identity plus
        // .Unknown gives its folder name.
        Assert.Equal(new[] { stored }, description.DiskInfo.SelectMany(d => d.Volumes).Where(v => v.Enabled).Select(v => v.Identity + ".Unknown"));
    }

    // Blocks in the newest stored version: a header (lengths, a flag, one MD5 per 64 KB block), then (index, bytes) per block.
    private static int StoredBlocks(string folder)
    {
        // The last name in sort order is taken as the newest version.
        string latest = Directory.GetFiles(folder).OrderBy(f => f).Last();
        using (var reader = new BinaryReader(File.OpenRead(latest)))
        {
            // The first Int64 is the volume length in bytes; it sets both the number of MD5s in
            // the header and the size of the last block.
            long length = reader.ReadInt64();
            // Skips the header: 21 bytes plus one 16-byte MD5 per block, rounding up. A length of
            // 100000 bytes gives 2 blocks, so the records start at 21 + 32 = 53.
            reader.BaseStream.Position = 21 + 16 * ((length + 65535) / 65536);
            int blocks = 0;
            for (; reader.BaseStream.Position < reader.BaseStream.Length; blocks++)
            {
                // Each record begins with its Int32 block index; the index times 64 KB is where
                // the block starts in the volume.
                long start = reader.ReadInt32() * 65536L;
                // Full blocks are 64 KB and the last one may be shorter. With a length of 100000,
                // block 1 starts at 65536 and is 34464 bytes long.
                reader.BaseStream.Position += Math.Min(65536, length - start);
            }
            return blocks;
        }
    }

    /// <summary>
    /// full sets IsGfsJobSelected on the task, which is how the encryption step asks for its full
    /// run; the license check is bypassed for every run.
    /// </summary>
    private static bool Run(BackupDiskImagePlan plan, bool full = false)
    {
        var task = new DiskImageBackupTask(plan) { IsGfsJobSelected = full };
        task.SetLicenseBypassed(true);
        return task.Run();
    }
}
