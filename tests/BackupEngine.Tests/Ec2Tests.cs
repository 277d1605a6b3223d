/*
 * Exercises EC2 backup and restore against a local folder that the engine uses as region local.
 * That folder has subfolders for volumes, instances, snapshots and images, and each item is a file
 * named by its id. Setup fills the folder and the shared fields folder, ec2, storage and
 * connection, and the tests that use these fields call it first. The two tests that reuse another
 * class's backup set ec2 themselves. Backups go through CloudVMBackupEc2Job, and restores through
 * CloudVMRestoreEC2Runner or the EC2 restore tasks, all of them run by Run with the license check
 * bypassed. The asserts then read the XML and image files the runs left behind.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DiscUtils;
using DiscUtils.Ntfs;
using DiscUtils.Partitions;
using DiscUtils.Streams;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.S3Client.EC2.XmlSyntax;
using Xunit;

public class Ec2Tests
{
    /// <summary>
    /// These fields are set by Setup and shared by the helpers: folder is the test root, ec2 the
    /// EC2 folder, and storage the backup root of connection.
    /// </summary>
    private string folder, ec2, storage;
    private FileSystemConnection connection;

    // An EC2 stand-in folder with this machine's instance i-1: volume vol-a at /dev/sda1 (root, an NTFS disk) and vol-b at /dev/sdb.
    private void Setup()
    {
        folder = Path.Combine(Path.GetTempPath(), "ec2-" + Guid.NewGuid().ToString("N"));
        ec2 = Path.Combine(folder, "ec2");
        storage = Path.Combine(folder, "storage");
        string volumes = Path.Combine(ec2, "volumes");
        Directory.CreateDirectory(volumes);
        // Both volumes get an MBR disk with one NTFS partition holding a.txt = {1, 2, 3}; the
        // file-level restore later expects those bytes back from each.
        foreach (string name in new[] { "vol-a", "vol-b" })
        {
            using (var stream = File.Create(Path.Combine(volumes, name + ".img")))
            using (var disk = DiscUtils.Raw.Disk.Initialize(stream, Ownership.None, 16 * 1024 * 1024))
            {
                BiosPartitionTable.Initialize(disk, WellKnownPartitionType.WindowsNtfs);
                using (var ntfs = NtfsFileSystem.Format(disk.Partitions[0].Open(), name, Geometry.FromCapacity(disk.Capacity), disk.Partitions[0].FirstSector, disk.Partitions[0].SectorCount))
                using (var file = ntfs.OpenFile("a.txt", FileMode.Create))
                {
                    file.Write(new byte[] { 1, 2, 3 }, 0, 3);
                }
            }
        }
        // instance-id names the machine the engine runs on; the event-log test deletes it to make
        // the run fail.
        File.WriteAllText(Path.Combine(ec2, "instance-id"), "i-1");
        // A running instance with one security group and no tags. The mapping order here is the
        // order that the metadata's Snapshots list and the restored devices are expected to
        // follow.
        SerializeHelper<Instance>.ToXml(Path.Combine(ec2, "instances", "i-1.xml"), new Instance
        {
            instanceId = "i-1", instanceType = "t2.micro", rootDeviceName = "/dev/sda1", tags = new Tag[0],
            instanceState = new InstanceState { code = InstanceStateCodes.Running },
            SecurityGroups = new System.Collections.Generic.List<SecurityGroup> { new SecurityGroup { groupId = "sg-1" } },
            blockDeviceMappings = new[]
            {
                new BlockDeviceMapping { deviceName = "/dev/sda1", ebs = new Ebs { volumeId = "vol-a" } },
                new BlockDeviceMapping { deviceName = "/dev/sdb", ebs = new Ebs { volumeId = "vol-b" } }
            }
        });
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        EngineSettings.Instance.Ec2Folder = ec2;
        // DiskImagesFolder points at the volume images, so the engine reads them as disks.
        EngineSettings.Instance.DiskImagesFolder = volumes;
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = storage };
        EngineSettings.Instance.Accounts.Add(connection);
    }

    /// <summary>
    /// Retention is set to the largest count and age, so no image, snapshot or stored file is
    /// removed unless a test lowers it; both an image and a dump are requested.
    /// </summary>
    private CloudVMBackupEC2Plan BackupPlan()
    {
        var plan = new CloudVMBackupEC2Plan
        {
            ID = Guid.NewGuid(), Name = "Instance", ConnectionID = connection.ID.ToString(), EC2Args = new RestoreToEC2Args { RegionName = "local" },
            CreateAMI = true, UploadDump = true,
            AMIRetentionNumberOfVersions = int.MaxValue, AMIRetentionTime = TimeSpan.MaxValue,
            SnapshotsRetentionNumberOfVersions = int.MaxValue, SnapshotsRetentionTime = TimeSpan.MaxValue
        };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        return plan;
    }

    /// <summary>
    /// Each job passed here derives from BackupRunner2, so this one helper bypasses the license and
    /// runs any of them.
    /// </summary>
    private static bool Run(BackupRunner2 engine)
    {
        engine.SetLicenseBypassed(true);
        return engine.Run();
    }

    /// <summary>
    /// Returns the ids of one kind, taken from the file names in ec2/&lt;kind&gt; without their
    /// extension; the pattern defaults to *.xml.
    /// </summary>
    private string[] Ids(string kind, string pattern = "*.xml")
    {
        return Directory.GetFiles(Path.Combine(ec2, kind), pattern).Select(Path.GetFileNameWithoutExtension).ToArray();
    }

    [Fact]
    public void BacksUpTheInstanceAsSnapshotsImageMftDumpAndMetadata()
    {
        Setup();
        Assert.True(Run(new CloudVMBackupEc2Job(BackupPlan())));

        // Three snapshots: one per volume in the metadata plus the one behind the image's root
        // mapping, the same set the retention test lists.
        Assert.Equal(3, Ids("snapshots").Length);
        Assert.Single(Ids("images"));
        // ec2-backup.xml is a folder under storage/i-1/CloudVMBackupEC2 whose files are metadata
        // versions; the test reads the first.
        string metadata = Directory.GetFiles(Path.Combine(storage, "i-1", "CloudVMBackupEC2", "ec2-backup.xml"))[0];
        var data = SerializeHelper<CloudVMBackupEC2Data>.FromText(File.ReadAllText(metadata));
        Assert.Equal(Ids("images")[0], data.ImageId);
        // The snapshots follow the instance's mapping order, vol-a then vol-b.
        Assert.Equal(new[] { "vol-a", "vol-b" }, data.Snapshots.Select(s => s.VolumeId));
        // A snapshot is a byte-for-byte copy of its volume image.
        Assert.True(File.ReadAllBytes(Path.Combine(ec2, "volumes", "vol-b.img")).SequenceEqual(File.ReadAllBytes(Path.Combine(ec2, "snapshots", data.Snapshots[1].SnapshotId + ".img"))));
        // The dumps live under a folder named CloudVMBackupEC2.zip, one file per volume.
        string[] dumps = Directory.GetFiles(Path.Combine(storage, "i-1", "CloudVMBackupEC2.zip"), "*", SearchOption.AllDirectories);
        Assert.Equal(2, dumps.Length);
        // Each dump must contain FILE0, the text that NTFS MFT records commonly begin with.
        Assert.All(dumps, dump => Assert.Contains("FILE0", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(dump))));
    }

    // Without its instance id the run fails before any snapshot is made.
    [Fact]
    public void ABackupThatFailsBeforeItsSnapshotsStillWritesItsEventLogEntry()
    {
        Setup();
        CloudVMBackupEC2Plan plan = BackupPlan();
        plan.WindowsEventLogNotification.SendNotification = true;
        File.Delete(Path.Combine(ec2, "instance-id"));
        // The old value of MONO_EVENTLOG_TYPE is kept so the finally block can put it back; the
        // local: form makes Mono's event log write plain files under log.
        string log = Path.Combine(folder, "eventlog"), type = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
        Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + log);
        try
        {
            // The job must report failure and still write its event log entry.
            Assert.False(Run(new CloudVMBackupEc2Job(plan)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", type);
        }
        // Some .log file under the log folder must carry the zero snapshot count.
        Assert.Contains(Directory.GetFiles(log, "*.log", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains("Snapshots created: 0"));
    }

    [Fact]
    public void RetentionKeepsTheNewestImageByAgeAndTheSnapshotsAndStoredFilesOfTheNewestVersionByCount()
    {
        Setup();
        CloudVMBackupEC2Plan plan = BackupPlan();
        // A one-tick age puts every earlier image past the limit, and
        // AMIRetentionDeleteLastVersion is set as well; the asserts expect only the image of the
        // second run to remain.
        plan.AMIRetentionTime = TimeSpan.FromTicks(1);
        plan.AMIRetentionDeleteLastVersion = true;
        // A count of one keeps only the snapshots of the newest version.
        plan.SnapshotsRetentionNumberOfVersions = 1;
        Assert.True(Run(new CloudVMBackupEc2Job(plan)));
        Assert.True(Run(new CloudVMBackupEc2Job(plan)));

        // Single: only one metadata version is left after retention.
        string metadata = Directory.GetFiles(Path.Combine(storage, "i-1", "CloudVMBackupEC2", "ec2-backup.xml")).Single();
        // The two dumps that remain are the newest version's, one per volume.
        Assert.Equal(2, Directory.GetFiles(Path.Combine(storage, "i-1", "CloudVMBackupEC2.zip"), "*", SearchOption.AllDirectories).Length);
        var data = SerializeHelper<CloudVMBackupEC2Data>.FromText(File.ReadAllText(metadata));
        Assert.Equal(new[] { data.ImageId }, Ids("images"));
        var image = SerializeHelper<Image>.FromText(File.ReadAllText(Path.Combine(ec2, "images", data.ImageId + ".xml")));
        // The snapshots left are exactly the newest metadata's volume snapshots plus the snapshot
        // that the kept image's root mapping points to.
        Assert.Equal(data.Snapshots.Select(s => s.SnapshotId).Concat(new[] { image.blockDeviceMappings[0].ebs.snapshotId }).OrderBy(i => i), Ids("snapshots").OrderBy(i => i));
    }

    [Fact]
    public void RestoresTheInstanceAsANewInstanceThenItsVolumesToAnExistingOneThenItsFilesThroughAHelperInstance()
    {
        Setup();
        CloudVMBackupEC2Plan backup = BackupPlan();
        // Even with no image and no dump in the backup, the restore to a new instance reports an
        // image it created, as the status check shows.
        backup.CreateAMI = backup.UploadDump = false;
        Assert.True(Run(new CloudVMBackupEc2Job(backup)));
        CloudVMRestoreEC2Plan plan = RestoreAsNewInstance(out string created, out Instance instance);
        Assert.Equal(new[] { "/dev/sda1", "/dev/sdb" }, instance.blockDeviceMappings.Select(m => m.deviceName));
        // The restored volumes hold the same bytes as the originals.
        AssertSameData("vol-a", instance.blockDeviceMappings[0].ebs.volumeId);
        AssertSameData("vol-b", instance.blockDeviceMappings[1].ebs.volumeId);
        // The new instance is tagged Name = <source id>-ec2-restore.
        Assert.Contains(instance.tags, t => t.key == "Name" && t.value == "i-1-ec2-restore");
        // The status names the image it created and, as created volumes, only the /dev/sdb volume;
        // the root volume is not listed.
        Assert.Equal("Image created: " + Ids("images").Single() + ". Volumes created: " + instance.blockDeviceMappings[1].ebs.volumeId, PlanStatus.Load(plan.ID).Description);

        // Restoring into the created instance adds the backed-up volumes after its existing two,
        // as /dev/sdc and /dev/sdd.
        plan.RestoreTypeEC2 = CloudVMRestoreEC2Type.ExistedEcs;
        plan.TargetInstanceId = created;
        Assert.True(Run(new CloudVMRestoreEC2Runner(plan)));
        instance = SerializeHelper<Instance>.FromText(File.ReadAllText(Path.Combine(ec2, "instances", created + ".xml")));
        Assert.Equal(new[] { "/dev/sda1", "/dev/sdb", "/dev/sdc", "/dev/sdd" }, instance.blockDeviceMappings.Select(m => m.deviceName));
        AssertSameData("vol-a", instance.blockDeviceMappings[2].ebs.volumeId);
        AssertSameData("vol-b", instance.blockDeviceMappings[3].ebs.volumeId);

        // This is a file-level restore of C:\a.txt through a helper instance; the copies land
        // under RemoteRestoreFolder in one folder per source volume.
        plan.RestoreTypeEC2 = CloudVMRestoreEC2Type.RemoteRestore;
        plan.Items.Add(new PlanItem("C:\\a.txt"));
        plan.CustomPathFileLevelRestore = "files";
        EngineSettings.Instance.RemoteRestoreFolder = Path.Combine(folder, "remote");
        Assert.True(Run(new CloudVMRestoreEC2Runner(plan)));
        // The plan's saved status must end as Completed.
        Assert.Equal(ExecutionStatus.Completed, PlanStatus.Load(plan.ID).Mode);
        string[] copies = Directory.GetFiles(EngineSettings.Instance.RemoteRestoreFolder, "a.txt", SearchOption.AllDirectories).OrderBy(f => f).ToArray();
        // Ordered paths put vol-a before vol-b, matching the expected folder names.
        Assert.Equal(new[] { "vol-a", "vol-b" }, copies.Select(c => Path.GetFileName(Path.GetDirectoryName(c))));
        Assert.All(copies, copy => Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy)));
    }

    [Fact]
    public void RestoresTheInstanceFromTheImageOfItsBackupWithEachDataVolumeOnce()
    {
        Setup();
        Assert.True(Run(new CloudVMBackupEc2Job(BackupPlan())));
        // This time the backup made an image, and the new instance comes from it.
        CloudVMRestoreEC2Plan plan = RestoreAsNewInstance(out _, out Instance instance);
        Assert.Equal(new[] { "/dev/sda1", "/dev/sdb" }, instance.blockDeviceMappings.Select(m => m.deviceName));
        var attached = Ids("instances").SelectMany(i => SerializeHelper<Instance>.FromText(File.ReadAllText(Path.Combine(ec2, "instances", i + ".xml"))).blockDeviceMappings).Select(m => m.ebs.volumeId);
        // Every volume record in the ec2 folder must be attached to some instance, so no restored
        // volume is left unattached.
        Assert.All(Ids("volumes"), v => Assert.Contains(v, attached));
        // Unlike the restore from a backup without an image, the status lists no created volumes.
        Assert.Matches("^Image created: ami-[^ ]+$", PlanStatus.Load(plan.ID).Description);
    }

    // A helper instance whose folder holds no status runs no file-level restore.
    [Fact]
    public void PollingAHelperInstanceEndsWhenItReportsNoStatus()
    {
        Setup();
        EngineSettings.Instance.RemoteRestoreFolder = Path.Combine(folder, "remote");
        // i-idle is a helper id whose folder under RemoteRestoreFolder is created empty, so it
        // reports no status.
        var execParams = new RemoteExecParams { InstanceId = "i-idle" };
        string helper = Directory.CreateDirectory(Path.Combine(EngineSettings.Instance.RemoteRestoreFolder, execParams.InstanceId)).FullName;
        var plan = new CloudVMRestoreEC2Plan { ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), RestoreToEC2 = new RestoreToEC2Args { RegionName = "local" } };
        // Poll runs on a worker task so the test can bound it to ten seconds instead of hanging.
        var poll = Task.Run(() => new PollingRunner(plan).Poll(RemoteRestoreFactory.Create(plan, new RemoteRestoreContext(null)), execParams));
        bool ended = poll.Wait(TimeSpan.FromSeconds(10));
        // The folder is removed whether or not the poll ended, before any assert can throw.
        Directory.Delete(helper); // a poll still going on ends as failed
        Assert.True(ended);
        // An empty status folder means the helper ran nothing, and the poll counts that as
        // Completed.
        Assert.Equal(RemoteDiskImageRestoreJob.PollOutcome.Completed, poll.Result);
    }

    /// <summary>
    /// Derives from the runner only to give the test access to WaitForRemoteExecution.
    /// </summary>
    private class PollingRunner : CloudVMRestoreEC2Runner
    {
        internal PollingRunner(CloudVMRestoreEC2Plan plan) : base(plan)
        {
        }

        internal RemoteDiskImageRestoreJob.PollOutcome Poll(IRemoteRestoreSession session, RemoteExecParams execParams)
        {
            return WaitForRemoteExecution(session, execParams);
        }
    }

    /// <summary>
    /// Restores i-1 as a new, running instance in local-a at the current point in time. Single
    /// requires exactly one instance id besides i-1, and that instance's record is read back for
    /// the asserts.
    /// </summary>
    private CloudVMRestoreEC2Plan RestoreAsNewInstance(out string created, out Instance instance)
    {
        var plan = new CloudVMRestoreEC2Plan
        {
            ID = Guid.NewGuid(), Name = "Restore", ConnectionID = connection.ID.ToString(), RestoreSourcePrefix = "i-1", PointInTime = DateTime.Now,
            RestoreTypeEC2 = CloudVMRestoreEC2Type.New, IsRunInstance = true, RestoreToEC2 = new RestoreToEC2Args { RegionName = "local", AvailabilityZone = "local-a" }
        };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        Assert.True(Run(new CloudVMRestoreEC2Runner(plan)));
        created = Ids("instances").Single(i => i != "i-1");
        instance = SerializeHelper<Instance>.FromText(File.ReadAllText(Path.Combine(ec2, "instances", created + ".xml")));
        return plan;
    }

    /// <summary>
    /// Compares two volume images in ec2/volumes byte for byte.
    /// </summary>
    private void AssertSameData(string source, string volume)
    {
        Assert.True(File.ReadAllBytes(Path.Combine(ec2, "volumes", source + ".img")).SequenceEqual(File.ReadAllBytes(Path.Combine(ec2, "volumes", volume + ".img"))));
    }

    [Fact]
    public void RestoresADiskImageBackupToAnEc2Instance()
    {
        // Reuses DiskImageRestoreTests to build and back up a disk image; Setup is not called, so
        // ec2 is set here inside that test's folder.
        var source = new DiskImageRestoreTests();
        RestoreDiskImagePlan plan = source.BackUp<RestoreDiskImagePlan>();
        ec2 = Path.Combine(source.folder, "ec2");
        EngineSettings.Instance.Ec2Folder = ec2;
        plan.RestoreToEC2 = new RestoreToEC2Args { RegionName = "local" };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        Assert.True(Run(new Ec2RestoreTask(plan)));

        // The restore is expected to create a single instance, so the first record is read.
        Instance instance = SerializeHelper<Instance>.FromText(File.ReadAllText(Directory.GetFiles(Path.Combine(ec2, "instances"))[0]));
        Assert.Contains(instance.tags, t => t.key == "Name" && t.value == plan.RestoreToEC2.InstanceNameTag);
        // The restored instance has exactly one volume, whose image is compared with the source
        // disk.
        using (var restored = File.OpenRead(Path.Combine(ec2, "volumes", instance.blockDeviceMappings.Single().ebs.volumeId + ".img")))
        using (var disk = new DiscUtils.Raw.Disk(source.image, FileAccess.Read))
        {
            // Only the bytes up to the end of the first partition are compared: a partition ending
            // at sector 63 + 1000 gives 1063 × 512 = 544256 bytes.
            long length = (disk.Partitions[0].FirstSector + disk.Partitions[0].SectorCount) * 512;
            Assert.Equal(DiskImageRestoreTests.Bytes(disk.Content, length), DiskImageRestoreTests.Bytes(restored, length));
        }
    }

    [Fact]
    public void RestoresAVirtualMachineBackupToAnEc2Instance()
    {
        RestoreVirtualMachinesToCloudPlan plan = CloudRestoreTests.BackUpVm(out HyperVTests vm);
        ec2 = Path.Combine(vm.folder, "ec2");
        EngineSettings.Instance.Ec2Folder = ec2;
        // The Hyper-V backup is restored with the EBSSnapshotToStandaloneAMI restore kind.
        plan.RestoreToEC2 = new RestoreToEC2Args { RegionName = "local", EC2RestoreType = RestoreToEC2Args.EC2RestoreTypeEnum.EBSSnapshotToStandaloneAMI };
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        Assert.True(Run(new Ec2RestoreJob(plan)));

        Instance instance = SerializeHelper<Instance>.FromText(File.ReadAllText(Directory.GetFiles(Path.Combine(ec2, "instances"))[0]));
        // The single restored volume must equal the machine's disk.
        using (var restored = File.OpenRead(Path.Combine(ec2, "volumes", instance.blockDeviceMappings.Single().ebs.volumeId + ".img")))
        {
            CloudRestoreTests.AssertSameDisk(vm, restored);
        }
    }
}
