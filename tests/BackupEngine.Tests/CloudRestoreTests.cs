/*
 * Tests that a disk image backup and a Hyper-V machine backup restore correctly to Azure, Google
 * Compute Engine, a remote helper and virtual disk files. Each test first builds a fresh backup
 * through DiskImageRestoreTests or HyperVTests. It then points one EngineSettings folder at a
 * subfolder of that backup's temp folder and runs the matching engine through Run. Where the
 * engine writes an XML record, the test reads it to find the restored disk. The restored bytes are
 * compared with the source image, or with the machine's stored VHD, over the source's length or
 * capacity.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class CloudRestoreTests
{
    /// <summary>
    /// xUnit makes a new test class instance for each test method, so every test gets its own temp
    /// folder and image path; BackUpDisk fills source.image before the asserts read it.
    /// </summary>
    private readonly DiskImageRestoreTests source = new DiskImageRestoreTests();

    [Fact]
    public void RestoresADiskImageBackupToAnAzureVirtualMachine()
    {
        RestoreDiskImagePlan plan = BackUpDisk();
        EngineSettings.Instance.AzureFolder = Path.Combine(source.folder, "azure");
        // The VM size given here is checked back from the size attribute of the VM record the run
        // writes.
        plan.RestoreToAzure = new RestoreToAzureArgs { AzureRestoreType = RestoreToAzureArgs.AzureRestoreTypeEnum.AzureBlob, Location = "westeurope", VMSize = "Standard_B1s" };

        Assert.True(Run(new AzureRestoreStep(plan)));
        // Only the first file under azure/vms is read; its Disk element holds the path of the
        // restored VHD that is compared with the image.
        var vm = XElement.Load(Directory.GetFiles(Path.Combine(source.folder, "azure", "vms"))[0]);
        Assert.Equal("Standard_B1s", (string)vm.Attribute("size"));
        using (var vhd = new DiscUtils.Vhd.Disk((string)vm.Element("Disk"), FileAccess.Read))
        {
            AssertSameBytes(vhd.Content);
        }
    }

    [Fact]
    public void RestoresADiskImageBackupToAGoogleComputeEngineInstance()
    {
        RestoreDiskImagePlan plan = BackUpDisk();
        EngineSettings.Instance.GceFolder = Path.Combine(source.folder, "gce");
        plan.RestoreToGCE = new RestoreToGCEArgs { GCERestoreType = RestoreToGCEArgs.GCERestoreTypeEnum.Instance, Zone = "europe-west1-b", MachineType = "e2-small" };

        Assert.True(Run(new GceRestoreStep(plan)));
        // Only the first file under gce/instances is read; its Disk element is the path of the
        // restored disk, opened as a plain file.
        var instance = XElement.Load(Directory.GetFiles(Path.Combine(source.folder, "gce", "instances"))[0]);
        Assert.Equal("e2-small", (string)instance.Attribute("machineType"));
        using (var disk = File.OpenRead((string)instance.Element("Disk")))
        {
            AssertSameBytes(disk);
        }
    }

    [Fact]
    public void RestoresADiskImageBackupRemotelyThroughAHelperVm()
    {
        RestoreDiskImagePlan plan = BackUpDisk();
        EngineSettings.Instance.RemoteRestoreFolder = Path.Combine(source.folder, "helper");
        // The remote restore is set through IsRemoteRestore and the prefix, on top of otherwise
        // default Azure arguments.
        plan.RestoreToAzure = new RestoreToAzureArgs();
        plan.IsRemoteRestore = true;
        plan.RemoteRestorePrefix = "helper-";

        Assert.True(Run(new RemoteDiskImageRestoreJob(plan)));
        // Single() requires exactly one disk0.img anywhere under the helper folder, so a missing
        // or a second copy fails the test.
        using (var disk = File.OpenRead(Directory.GetFiles(Path.Combine(source.folder, "helper"), "disk0.img", SearchOption.AllDirectories).Single()))
        {
            AssertSameBytes(disk);
        }
        // After the run no remote execution parameters remain for the plan.
        Assert.Null(RemoteExecParams.GetRemoteExecuteParams(plan));
    }

    [Fact]
    public void RestoresAVirtualMachineBackupAsVirtualDiskFiles()
    {
        RestoreVirtualMachinesToCloudPlan plan = BackUpVm(out HyperVTests vm);
        plan.Destination = Path.Combine(vm.folder, "restored");
        plan.RestoreToVirtualDisk = new VirtualDiskRestoreSettings { DiskImageFileFormat = new VirtualDiskFileFormat("VHD", "dynamic", true) };

        Assert.True(Run(new VmVirtualDiskRestoreTask(plan)));
        // The first file in Destination is opened as a VHD and its content compared with the
        // stored machine disk.
        using (var restored = new DiscUtils.Vhd.Disk(Directory.GetFiles(plan.Destination)[0], FileAccess.Read))
        {
            AssertSameDisk(vm, restored.Content);
        }
    }

    [Fact]
    public void RestoresAVirtualMachineBackupToAnAzureVirtualMachine()
    {
        RestoreVirtualMachinesToCloudPlan plan = BackUpVm(out HyperVTests vm);
        EngineSettings.Instance.AzureFolder = Path.Combine(vm.folder, "azure");
        plan.RestoreToAzure = new RestoreToAzureArgs { Location = "westeurope", VMSize = "Standard_B1s" };

        Assert.True(Run(new AzureRestoreJob(plan)));
        var machine = XElement.Load(Directory.GetFiles(Path.Combine(vm.folder, "azure", "vms"))[0]);
        using (var restored = new DiscUtils.Vhd.Disk((string)machine.Element("Disk"), FileAccess.Read))
        {
            AssertSameDisk(vm, restored.Content);
        }
    }

    [Fact]
    public void RestoresAVirtualMachineBackupToAGoogleComputeEngineInstance()
    {
        RestoreVirtualMachinesToCloudPlan plan = BackUpVm(out HyperVTests vm);
        EngineSettings.Instance.GceFolder = Path.Combine(vm.folder, "gce");
        plan.RestoreToGCE = new RestoreToGCEArgs { GCERestoreType = RestoreToGCEArgs.GCERestoreTypeEnum.Instance, Zone = "europe-west1-b", MachineType = "e2-small" };

        Assert.True(Run(new VmGceRestoreTask(plan)));
        // The instance record is named after the restored VM, vm1.xml, and its Disk element is the
        // restored disk's path.
        var instance = XElement.Load(Path.Combine(vm.folder, "gce", "instances", "vm1.xml"));
        using (var restored = File.OpenRead((string)instance.Element("Disk")))
        {
            AssertSameDisk(vm, restored);
        }
    }

    /// <summary>
    /// Compares the restored stream with the stored disk hv1/vm1/disk0.vhd over the stored disk's
    /// whole capacity, reading both from position 0; a restored stream shorter than that capacity
    /// throws instead of comparing.
    /// </summary>
    internal static void AssertSameDisk(HyperVTests vm, Stream restored)
    {
        using (var stored = new DiscUtils.Vhd.Disk(Path.Combine(vm.folder, "hv1", "vm1", "disk0.vhd"), FileAccess.Read))
        {
            Assert.True(DiskImageRestoreTests.Bytes(stored.Content, stored.Capacity).SequenceEqual(DiskImageRestoreTests.Bytes(restored, stored.Capacity)));
        }
    }

    // The Hyper-V machine backup of HyperVTests (one VHD disk); the plan restores that machine.
    internal static RestoreVirtualMachinesToCloudPlan BackUpVm(out HyperVTests vm)
    {
        vm = new HyperVTests();
        vm.Backup();
        // A restore point one minute after now falls after the backup just made, so that backup is
        // within reach of the plan.
        return new RestoreVirtualMachinesToCloudPlan { ID = Guid.NewGuid(), Name = "VM restore", ConnectionID = vm.connection.ID.ToString(), HostType = HostType.HyperV, HostName = "hv1", VmName = "vm1", PointInTime = DateTime.Now.AddMinutes(1) };
    }

    // The disk image backup of DiskImageRestoreTests; the restored disks keep the source disk's size.
    private RestoreDiskImagePlan BackUpDisk()
    {
        RestoreDiskImagePlan plan = source.BackUp<RestoreDiskImagePlan>();
        // The restored disk's capacity is set to the image file's length, the 16 MiB built by
        // DiskImageRestoreTests.BackUp.
        plan.RestoreDiskConfiguration[0].Capacity = new FileInfo(source.image).Length;
        return plan;
    }

    /// <summary>
    /// Compares every byte of the source image with the same number of bytes from the start of the
    /// restored stream; bytes past that length are not checked.
    /// </summary>
    private void AssertSameBytes(Stream restored)
    {
        byte[] expected = File.ReadAllBytes(source.image);
        Assert.True(expected.SequenceEqual(DiskImageRestoreTests.Bytes(restored, expected.Length)));
    }

    /// <summary>
    /// Points the static log file at the engine's plan log before running, and bypasses the license
    /// check so the run is not stopped by it.
    /// </summary>
    private static bool Run(BackupRunner2 engine)
    {
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(engine.Plan());
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }
}
