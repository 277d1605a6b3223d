/*
 * Exercises ESXi virtual machine backup and restore against a host folder in which each machine is
 * a datastore folder holding a .vmx text config and a raw .vmdk disk. The constructor, which xUnit
 * runs once per test, gives each test a fresh folder, settings location, host folder and
 * FileSystemConnection. AddVm fills the datastore, and BackupPlan with Backup runs VmBackupTask.
 * RestorePlan with Restore runs EsxiVmRestoreTask, while RestoreSnapshot goes through
 * RestoreExecutor for item-based restores. The asserts then read the storage tree, the datastore
 * files and the plan log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class EsxiTests
{
    /// <summary>
    /// A new GUID per instance keeps each test's folder apart from the others.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "esxi-" + Guid.NewGuid().ToString("N"));
    private readonly FileSystemConnection connection;

    public EsxiTests()
    {
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        HostFolder(folder);
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
    }

    // The host stand-in's folder: its host.cfg (version, guest types) and an empty datastore.
    private static void HostFolder(string folder)
    {
        // EsxiHostFolder makes this folder the host that the plans reach as esxi1; the method is
        // static so the disk-image test can place a host in another test's folder.
        EngineSettings.Instance.EsxiHostFolder = Path.Combine(folder, "host");
        Directory.CreateDirectory(Path.Combine(folder, "host", "datastore1"));
        // host.cfg lines use the same key = "value" form as .vmx files.
        File.WriteAllLines(Path.Combine(folder, "host", "host.cfg"), new[] { "version = \"6.7\"", "guestOS = \"otherGuest otherGuestFamily e1000\"" });
    }

    // A machine folder on the host stand-in's datastore: a .vmx config and one raw disk of random bytes.
    private string AddVm(string name, bool running)
    {
        string vm = Path.Combine(folder, "host", "datastore1", name);
        Directory.CreateDirectory(vm);
        // The .vmx records the power state that OnlyRunning selects by, and disk0.fileName ties
        // the config to the raw disk written next.
        File.WriteAllLines(Path.Combine(vm, name + ".vmx"), new[] { "displayName = \"" + name + "\"", "uuid.bios = \"" + Guid.NewGuid() + "\"",
            "guestOS = \"ubuntu64Guest\"", "memSize = \"512\"", "numvcpus = \"1\"", "powerState = \"" + (running ? "poweredOn" : "poweredOff") + "\"",
            "disk0.fileName = \"" + name + ".vmdk\"", "disk0.uuid = \"" + Guid.NewGuid() + "\"" });
        var bytes = new byte[4 * 1024 * 1024];
        // The disk bytes come from a Random seeded with the name's hash, so each machine gets its
        // own content.
        new Random(name.GetHashCode()).NextBytes(bytes);
        File.WriteAllBytes(Path.Combine(vm, name + ".vmdk"), bytes);
        // The disk path is returned so tests can change the disk and compare restores with it.
        return Path.Combine(vm, name + ".vmdk");
    }

    private BackupVirtualMachinesESXiPlan BackupPlan(VMBackupTypes type, params string[] names)
    {
        // VirtualMachines lists the names used by SelectedOnly; block-level upload with change
        // tracking lets a later run send only the changed areas.
        var plan = new BackupVirtualMachinesESXiPlan { ID = Guid.NewGuid(), Name = "VMs", ConnectionID = connection.ID.ToString(), Host = "esxi1", ConnectionHost = "esxi1",
            VMBackupType = type, VirtualMachines = names.ToList(), UseBlockLevelUpload = true, UseChangeBlockTracking = true };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        return plan;
    }

    private static bool Backup(BackupVirtualMachinesESXiPlan plan)
    {
        var task = new VmBackupTask(plan);
        task.SetLicenseBypassed(true);
        return task.Run();
    }

    [Fact]
    public void BacksUpDisksAndConfigThenOnlyChangedBlocksAndRemovesTheSnapshot()
    {
        string disk = AddVm("vm1", true);
        var plan = BackupPlan(VMBackupTypes.All);
        // An entry for the machine with no disk list keeps all its disks.
        plan.VirtualMachinesEx.Add(new VirtualMachineDisks { VMName = "vm1", DiskInfo = null });
        Assert.True(Backup(plan));
        // Each machine is stored under VMware/<host>/<name>, with one folder for the disk and one
        // for vm.config.
        string stored = Path.Combine(folder, "storage", "VMware", "esxi1", "vm1");
        Assert.True(Directory.Exists(Path.Combine(stored, "vm1.vmdk")));
        Assert.True(Directory.Exists(Path.Combine(stored, "vm.config")));
        // The backup snapshot, named after the plan id, is gone once the run ends.
        Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(disk), "snapshots", "Backup snapshot for plan " + plan.ID)));

        using (var stream = File.OpenWrite(disk))
        {
            // Three bytes at offset 300000 make a single changed area.
            stream.Position = 300000;
            stream.Write(new byte[] { 7, 7, 7 }, 0, 3);
        }
        System.Threading.Thread.Sleep(1000);
        Assert.True(Backup(plan));
        var history = new HistoryComparer(connection, true, false).B();
        // Two runs give two backups of vm1 and two versions of its disk.
        Assert.Equal(2, history.GetVmBackups("esxi1", HostType.Esxi, "vm1").Count);
        var versions = history.GetFile("/VMware/esxi1/vm1/vm1.vmdk").Versions;
        // The second version takes at most 2 MB compressed, against a 4 MB disk of random bytes.
        Assert.InRange(versions[1].CompressedSize, 1, 2 * 1024 * 1024);
        // The log line must show a value and then an area count of 1.
        Assert.Matches("Changed areas count: [-0-9a-f]+, 1\\s", File.ReadAllText(TordaFenLogger.LogFileName));
        using (var restored = new MemoryStream())
        {
            // Restoring version 1 rebuilds the disk as it was after the write.
            BlockLevelVersionItem.Restore(connection, versions, versions[1], restored);
            Assert.Equal(File.ReadAllBytes(disk), restored.ToArray());
        }
    }

    [Fact]
    public void RestoresAVmUnderANewNameOnTheDatastoreAndPowersItOn()
    {
        string disk = AddVm("vm1", true);
        Assert.True(Backup(BackupPlan(VMBackupTypes.All)));
        // Two new names restore vm1 twice, beside the running original.
        var plan = RestorePlan("vm2", "vm3");
        plan.PoweronVMAfterRestore = true;
        Assert.True(Restore(plan));
        foreach (string name in new[] { "vm2", "vm3" })
        {
            string restored = Path.Combine(folder, "host", "datastore1", name);
            // The disk keeps its stored file name, while the folder and the .vmx take the new
            // name.
            Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(restored, "vm1.vmdk")));
            Assert.Contains("powerState = \"poweredOn\"", File.ReadAllText(Path.Combine(restored, name + ".vmx")));
        }
    }

    [Fact]
    public void BacksUpOnlyRunningVmsOrTheSelectedOnesAndFailsOnASelectedVmTheHostLacks()
    {
        AddVm("a", true);
        AddVm("b", false);
        AddVm("c", true);
        string stored = Path.Combine(folder, "storage", "VMware", "esxi1");
        Assert.True(Backup(BackupPlan(VMBackupTypes.OnlyRunning)));
        // OnlyRunning stores a and c, whose .vmx says poweredOn, and skips b.
        Assert.Equal(new[] { "a", "c" }, Directory.GetDirectories(stored).Select(Path.GetFileName).OrderBy(n => n));
        // A selected machine that the host lacks fails the run, but b is still stored.
        Assert.False(Backup(BackupPlan(VMBackupTypes.SelectedOnly, "b", "ghost")));
        Assert.Equal(new[] { "a", "b", "c" }, Directory.GetDirectories(stored).Select(Path.GetFileName).OrderBy(n => n));
    }

    [Fact]
    public void RestoreOverARunningVmOfTheSameNameUnregistersItAndCreatesTheNewOneBeside()
    {
        string disk = AddVm("vm1", true);
        Assert.True(Backup(BackupPlan(VMBackupTypes.All)));
        byte[] original = File.ReadAllBytes(disk);
        // Zeroing the live disk shows that the restored copy comes from the backup.
        File.WriteAllBytes(disk, new byte[4096]);
        var plan = RestorePlan("vm1");
        plan.BehaviorOnCoincidence = VMRestoreBehavior.ReplaceExisting;
        Assert.True(Restore(plan));
        // The old machine is powered off and its .vmx is renamed with an .unregistered suffix.
        Assert.Contains("poweredOff", File.ReadAllText(disk.Replace(".vmdk", ".vmx.unregistered")));
        // The new machine goes to the vm1_1 folder yet keeps the file names vm1.vmx and vm1.vmdk.
        string created = Path.Combine(folder, "host", "datastore1", "vm1_1");
        Assert.Equal(original, File.ReadAllBytes(Path.Combine(created, "vm1.vmdk")));
        Assert.Contains("poweredOff", File.ReadAllText(Path.Combine(created, "vm1.vmx")));
    }

    [Fact]
    public void RestoreBesideARunningVmOfTheSameNameKeepsItAndRenamesTheNewOne()
    {
        string disk = AddVm("vm1", true);
        Assert.True(Backup(BackupPlan(VMBackupTypes.All)));
        var plan = RestorePlan("vm1");
        plan.BehaviorOnCoincidence = VMRestoreBehavior.RenameNew;
        Assert.True(Restore(plan));
        // The original stays registered and running.
        Assert.Contains("poweredOn", File.ReadAllText(disk.Replace(".vmdk", ".vmx")));
        string created = Path.Combine(folder, "host", "datastore1", "vm1_1");
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(created, "vm1.vmdk")));
        // Here the .vmx and displayName take the new name vm1_1, while the disk keeps vm1.vmdk.
        Assert.Contains("displayName = \"vm1_1\"", File.ReadAllText(Path.Combine(created, "vm1_1.vmx")));
    }

    [Fact]
    public void RestoresTheStoredFilesOfAVmSnapshotToADirectoryAndFailsOnAPathItLacks()
    {
        string disk = AddVm("vm1", true);
        Assert.True(Backup(BackupPlan(VMBackupTypes.All)));
        // The point in time is the time of the first stored version of vm.backup.db.
        DateTime point = new HistoryComparer(connection, true, false).B().GetFile("/VMware/esxi1/vm1/vm.backup.db").Versions[0].ModifyDateUTC;
        // Item form: the stored machine path, |, the point in round-trip ISO 8601, an empty field
        // between two more | separators, then the path inside the snapshot.
        string item = "VMware\\esxi1\\vm1|" + point.ToString("o") + "||";
        string destination = Path.Combine(folder, "restored");
        // The path vm1 restores the whole machine: its disk and a vm.config that records the guest
        // type.
        Assert.True(RestoreSnapshot(item + "vm1", destination, point));
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(destination, "vm1.vmdk")));
        Assert.Contains("<GuestId>ubuntu64Guest</GuestId>", File.ReadAllText(Path.Combine(destination, "vm.config")));
        // A path the snapshot lacks fails the run and logs the missing-files error.
        Assert.False(RestoreSnapshot(item + "vm1\\none.vmdk", destination, point));
        Assert.Contains("Error files not found for restore.", File.ReadAllText(TordaFenLogger.LogFileName));
    }

    [Fact]
    public void RestoresTheStoredDiskOfAVmWithTheVmRestoreType()
    {
        string disk = AddVm("vm1", true);
        Assert.True(Backup(BackupPlan(VMBackupTypes.All)));
        // With RestorePlanType.VM the item is the plain stored path of the disk, and the point a
        // minute ahead takes in the version just made.
        Assert.True(RestoreSnapshot("\\VMware\\esxi1\\vm1\\vm1.vmdk", Path.Combine(folder, "restored"), DateTime.UtcNow.AddMinutes(1), RestorePlanType.VM));
        Assert.Equal(File.ReadAllBytes(disk), File.ReadAllBytes(Path.Combine(folder, "restored", "vm1.vmdk")));
    }

    /// <summary>A restore of vm1 of esxi1 onto datastore1, once under each new name.</summary>
    private RestoreVirtualMachinesESXiPlan RestorePlan(params string[] newNames)
    {
        // A PointInTime one minute ahead covers the backup made just before.
        var plan = new RestoreVirtualMachinesESXiPlan { ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), ConnectionHost = "esxi1",
            Datastore = "datastore1", PointInTime = DateTime.UtcNow.AddMinutes(1) };
        foreach (string name in newNames)
        {
            plan.VirtualMachines.Add(new RestoredVirtualMachine { HostName = "esxi1", VMName = "vm1", NewVMName = name });
        }
        return plan;
    }

    private static bool Restore(RestoreVirtualMachinesESXiPlan plan)
    {
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var task = new EsxiVmRestoreTask(plan);
        task.SetLicenseBypassed(true);
        return task.Run();
    }

    private bool RestoreSnapshot(string item, string destination, DateTime point, RestorePlanType type = RestorePlanType.Esx)
    {
        // type defaults to Esx; the destination is a plain directory.
        var plan = new RestorePlan { ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), Destination = destination, RestorePlanType = type, RestoreType = RestoreType.Restore, PointInTime = point };
        plan.Items.Add(new PlanItem(item));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var executor = new RestoreExecutor(plan);
        executor.SetLicenseBypassed(true);
        return executor.Run();
    }

    // Two disks of one capacity: each goes to its own disk of the new machine.
    [Fact]
    public void RestoresADiskImageBackupAsANewVmOnTheDatastore()
    {
        var source = new DiskImageRestoreTests();
        RestoreDiskImagePlan plan = source.BackUp<RestoreDiskImagePlan>();
        // disk1.img is copied from disk0.img before the new write, so the second backup sees two
        // disks with different contents.
        string second = Path.Combine(source.folder, "disks", "disk1.img");
        File.Copy(source.image, second);
        source.WriteFile(9, 9, 9);
        source.RunBackup();
        // One restore disk per source disk, each described by the engine's own reader; both
        // capacities are set to the copy's size, and the two files have the same length.
        plan.RestoreDiskConfiguration = RestoreDiskImagePlan.CreateOneToOneRestoreDisks(new[] { DiskImageDisk.Open(source.image, 0).GetDiskInfo(), DiskImageDisk.Open(second, 1).GetDiskInfo() });
        Array.ForEach(plan.RestoreDiskConfiguration, d => d.Capacity = new FileInfo(second).Length);
        plan.DiskImageRestoreType = DiskImageRestoreTypeEnum.RESTORE_TO_DIRECTORY;
        plan.RestoreToVMware = new RestoreToVMwareArgs { Host = "esxi1", RestoreToHost = "esxi1", Datastore = "datastore1", VmName = "imaged", MemoryMB = 1024, NumCPUs = 2, PowerOnAfterRestore = true };
        // The host folder is created inside the source test's folder.
        HostFolder(source.folder);
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        // A datastore the host lacks fails the restore and keeps the machine of the same name.
        string existing = Path.Combine(source.folder, "host", "datastore1", "imaged", "imaged.vmx");
        Directory.CreateDirectory(Path.GetDirectoryName(existing));
        File.WriteAllLines(existing, new[] { "displayName = \"imaged\"", "powerState = \"poweredOn\"" });
        plan.RestoreToVMware.Datastore = "datastore2";
        var failing = new VmwareRestoreStep(plan);
        failing.SetLicenseBypassed(true);
        Assert.False(failing.Run());
        Assert.True(File.Exists(existing));
        plan.RestoreToVMware.Datastore = "datastore1";
        var step = new VmwareRestoreStep(plan);
        step.SetLicenseBypassed(true);
        Assert.True(step.Run());
        string vm = Path.Combine(source.folder, "host", "datastore1", "imaged");
        // The disks become Disk1.vmdk and Disk2.vmdk in source order, each equal to its image
        // file, the first one including the 9, 9, 9 write.
        Assert.Equal(File.ReadAllBytes(source.image), File.ReadAllBytes(Path.Combine(vm, "Disk1.vmdk")));
        Assert.Equal(File.ReadAllBytes(second), File.ReadAllBytes(Path.Combine(vm, "Disk2.vmdk")));
        Assert.Contains("powerState = \"poweredOn\"", File.ReadAllText(Path.Combine(vm, "imaged.vmx")));
    }
}
