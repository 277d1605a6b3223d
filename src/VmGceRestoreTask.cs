/*
 * Restores a virtual machine's disks to Google Compute Engine by queuing one upload job per disk
 * on the shared Runner, then a cleanup job over every collected upload, and running the queue from
 * FinishRestore. OnBeforeRestore calls GceCleanupJob.ClearInstance with the same client before any
 * disk is handled. RestoreDisk decides per disk whether the upload carries drivers, and puts
 * system disks at the head of PendingDisks while others are appended.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Base;
using DiscUtils;

class VmGceRestoreTask : VirtualMachineRestoreBase {
    private readonly GceRestoreClient client;
    /// <summary>
    /// Holds the uploads in the order the cleanup job receives them: each system disk is inserted
    /// at index 0, and the rest follow in the order RestoreDisk was called.
    /// </summary>
    protected readonly List<GceDiskUpload> PendingDisks = new List<GceDiskUpload>();

    public VmGceRestoreTask(RestoreVirtualMachinesToCloudPlan plan) : base(plan) {
        client = new GceRestoreClient(new ClientConfigFactory(), RestorePlan.RestoreToGCE);
    }

    protected override void OnBeforeRestore() {
        GceCleanupJob.ClearInstance(client);
    }

    protected override void RestoreDisk(VirtualDisk disk, string diskName) {
        RestorePlan.RestoreToGCE.InstancePlanTag = RestorePlan.Name;
        RestorePlan.RestoreToGCE.InstanceNameTag = Plan().GetActualConnection().BackupPath + LocalizedStrings.Messages.dc();

        Logger.Info(LocalizedStrings.Messages.Ew());
        Logger.Info(LocalizedStrings.Messages.fz());

        // True when SystemDiskCheck finds its marker path on the disk's file systems; false is the
        // fallback passed in.
        bool isSystemDisk = ResultHelper.FindInFileSystems<bool>(disk, SystemDiskCheck, false);
        // Drivers go in only when no OS type is set, the restore type is not Snapshot and the disk
        // is a system disk. Example: OSType Undefined, not Snapshot, marker found gives
        // skipDrivers false and upload flag true; the same settings on a data disk give true and
        // false.
        bool skipDrivers = (RestorePlan.RestoreToGCE.OSType != OSType.Undefined || RestorePlan.RestoreToGCE.GCERestoreType == RestoreToGCEArgs.GCERestoreTypeEnum.Snapshot);
        if (!skipDrivers) {
            skipDrivers = !isSystemDisk;
        }
        GceDiskUpload upload = new GceDiskUpload(new DiskContentStream(disk.Content, diskName, disk.Geometry, null), client, !skipDrivers, client.Config.DriversUrl);
        DiskUploadTask uploadJob = new DiskUploadTask(upload, PlanConnection, SetProgressDescription);
        if (isSystemDisk) {
            PendingDisks.Insert(0, upload);
            Runner.A(uploadJob, 0);
        } else {
            PendingDisks.Add(upload);
            Runner.Add(uploadJob);
        }
    }

    protected override void FinishRestore(string instanceName) {
        RestorePlan.RestoreToGCE.InstanceNameTag = instanceName;
        // Status is saved as Running before the queued jobs start.
        Status().Save(ExecutionStatus.Running);

        Logger.Info(LocalizedStrings.Messages.EX());

        // Added last so it is queued after every upload job.
        Runner.Add(new GceCleanupJob(PendingDisks, client, UpdateDescription));
        Status().Description = LocalizedStrings.Messages.Bn();
        Runner.Run();

        Logger.Info(LocalizedStrings.Messages.Ex());
    }

    /// <summary>
    /// Uses the marker's presence both as the found flag and as the returned value.
    /// </summary>
    static readonly Fn<DiscFileSystem, ResultHelper.ExistsResult<bool>> SystemDiskCheck = fileSystem => {
        string markerPath = LocalizedStrings.Messages.GA();
        bool exists = fileSystem.Exists(markerPath);
        return new ResultHelper.ExistsResult<bool>(exists, exists);
    };

    void UpdateDescription(string description) {
        Status().Description = description;
        // SaveAlways persists each description change that GceCleanupJob reports.
        Status().SaveAlways();
    }
}
