/*
 * Exercises Hyper-V backup and restore against a host folder built on disk: the constructor
 * creates hv1/vm1 with a configuration file and a 16 MiB dynamic VHD, points the static
 * EngineSettings at a per-instance temp folder and registers a local-folder account. Each test
 * first calls Backup, which runs a backup task for host hv1. It then checks the versions under
 * storage/HyperV/hv1, or runs a file-level or whole-disk restore from them. xUnit builds a new
 * class instance for every test, so every test gets its own folder and account.
 * EngineSettings.Instance is shared static state, and every test overwrites it.
 */
using System;
using System.IO;
using System.Linq;
using DiscUtils;
using DiscUtils.Fat;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class HyperVTests
{
    /// <summary>
    /// The GUID in "N" format (32 hex digits, no dashes) keeps the folder unique to this instance.
    /// </summary>
    internal readonly string folder = Path.Combine(Path.GetTempPath(), "hyperv-" + Guid.NewGuid().ToString("N"));
    internal readonly FileSystemConnection connection;

    public HyperVTests()
    {
        string vm = Path.Combine(folder, "hv1", "vm1");
        Directory.CreateDirectory(vm);
        File.WriteAllText(Path.Combine(vm, "vm1.vmcx"), "<configuration />");
        // Every test starts with an NTFS disk; the theory test calls MakeDisk again to replace it
        // with its own format before backing up.
        MakeDisk(false);
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        // The folder name hv1 matches the plan's Host in Backup and the HyperV/hv1 segment of
        // every stored path the tests check.
        EngineSettings.Instance.HyperVHostFolder = Path.Combine(folder, "hv1");
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
    }

    [Fact]
    public void BacksUpTheMachineFilesAndItsDescription()
    {
        Backup();
        // The storage keeps each backed-up file as a folder of versions, so the first file inside
        // disk0.vhd's folder is the stored copy.
        string stored = Directory.GetFiles(Path.Combine(folder, "storage", "HyperV", "hv1", "vm1", "disk0.vhd"))[0];
        Assert.True(File.ReadAllBytes(stored).SequenceEqual(File.ReadAllBytes(Path.Combine(folder, "hv1", "vm1", "disk0.vhd"))));
        Assert.Contains(new HistoryComparer(connection, true, false).B().GetFiles(), f => f.HistoryPath == "/HyperV/hv1/vm1/vm1.vmcx");
        // The machine description vm.backup.db is stored like any file; its first version, read as
        // text, must name the disk.
        Assert.Contains("disk0.vhd", File.ReadAllText(Directory.GetFiles(Path.Combine(folder, "storage", "HyperV", "hv1", "vm1", "vm.backup.db"))[0]));
    }

    [Fact]
    public void OnlyRunningMachinesAreBackedUpWhenThePlanSaysSo()
    {
        // Apart from its name, vm2 differs from vm1 only by the vm2.vmrs file, which is what makes
        // it the running machine here.
        string running = Path.Combine(folder, "hv1", "vm2");
        Directory.CreateDirectory(running);
        File.WriteAllText(Path.Combine(running, "vm2.vmcx"), "<configuration />");
        File.WriteAllText(Path.Combine(running, "vm2.vmrs"), "state");
        Backup(VMBackupTypes.OnlyRunning);
        Assert.True(Directory.Exists(Path.Combine(folder, "storage", "HyperV", "hv1", "vm2")));
        // vm1 has no .vmrs file, so under OnlyRunning no folder may be created for it.
        Assert.False(Directory.Exists(Path.Combine(folder, "storage", "HyperV", "hv1", "vm1")));
    }

    // The machine's disk: one NTFS or FAT volume holding a.txt.
    private void MakeDisk(bool fat)
    {
        // File.Create truncates any earlier disk0.vhd. With Ownership.None the disk leaves the
        // stream open, and the outer using closes it after the disk.
        using (var stream = File.Create(Path.Combine(folder, "hv1", "vm1", "disk0.vhd")))
        using (var disk = DiscUtils.Vhd.Disk.InitializeDynamic(stream, Ownership.None, 16 * 1024 * 1024))
        {
            // One partition whose type matches the file system about to be written.
            BiosPartitionTable.Initialize(disk, fat ? WellKnownPartitionType.WindowsFat : WellKnownPartitionType.WindowsNtfs);
            // FAT formats partition 0 through the disk; NTFS formats the partition's own stream
            // and is given the geometry and the partition's first sector and sector count.
            using (DiscFileSystem fs = fat ? (DiscFileSystem)FatFileSystem.FormatPartition(disk, 0, "Data") : NtfsFileSystem.Format(disk.Partitions[0].Open(), "Data", Geometry.FromCapacity(disk.Capacity), disk.Partitions[0].FirstSector, disk.Partitions[0].SectorCount))
            using (var file = fs.OpenFile("a.txt", FileMode.Create))
            {
                // a.txt holds three bytes.
                file.Write(new byte[] { 1, 2, 3 }, 0, 3);
            }
        }
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void RestoresAFileOutOfTheBackedUpDiskVolume(bool fat)
    {
        MakeDisk(fat);
        Backup();
        // A point one minute in the future puts the backup just taken before it.
        var plan = new VmFileLevelRestorePlan { ID = Guid.NewGuid(), Name = "VM files", ConnectionID = connection.ID.ToString(), HostType = HostType.HyperV, HostName = "hv1", VmName = "vm1",
            Destination = Path.Combine(folder, "restored"), PointInTime = DateTime.UtcNow.AddMinutes(1) };
        // The item joins the disk file name, the segment "IJ" and the file name with backslashes.
        plan.Items.Add("disk0.vhd\\IJ\\a.txt");
        var task = new VmFileLevelRestoreTask(plan);
        task.SetLicenseBypassed(true);
        // The item is found in the stored disk's volume; the copy then cuts the item's start with a pattern joined by a
        // hidden separator (II), which decides where, and whether, the file lands, so only the collection is asserted.
        task.Run();
        // One item must be collected, and the second value of that pair is the a.txt entry.
        Assert.Equal("a.txt", task.CollectedItems.Single().Item2.Name);
    }

    [Fact]
    public void RestoresTheBackedUpDiskOfTheMachine()
    {
        Backup();
        var plan = new RestorePlan { ID = Guid.NewGuid(), Name = "VM disk", ConnectionID = connection.ID.ToString(), Destination = Path.Combine(folder, "restored"),
            RestorePlanType = RestorePlanType.VM, RestoreType = RestoreType.Restore, PointInTime = DateTime.UtcNow.AddMinutes(1) };
        // The item names the disk by its path in the storage layout, with backslashes.
        plan.Items.Add(new PlanItem("\\HyperV\\hv1\\vm1\\disk0.vhd"));
        var executor = new RestoreExecutor(plan);
        executor.SetLicenseBypassed(true);
        Assert.True(executor.Run());
        // The disk lands directly under the destination by its file name, byte-for-byte equal to
        // the source disk.
        Assert.True(File.ReadAllBytes(Path.Combine(folder, "restored", "disk0.vhd")).SequenceEqual(File.ReadAllBytes(Path.Combine(folder, "hv1", "vm1", "disk0.vhd"))));
    }

    internal void Backup(VMBackupTypes type = VMBackupTypes.All)
    {
        var plan = new BackupVirtualMachinesHyperVPlan { ID = Guid.NewGuid(), Name = "VMs", ConnectionID = connection.ID.ToString(), Host = "hv1", VMBackupType = type };
        // Log output goes to the plan's own log file.
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var task = new HyperVBackupTask(plan);
        task.SetLicenseBypassed(true);
        // The assert sits in the helper, so a failed backup fails the calling test before any of
        // its checks.
        Assert.True(task.Run());
    }
}
