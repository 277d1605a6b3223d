/*
 * Restores backed-up virtual machine disks to EC2. RestoreDisk wraps each disk in an
 * Ec2DiskUpload, adds it to Ec2Disks and queues its upload task on the shared Runner, which the
 * base class runs. FinishRestore then sets the instance name tag to the version name and runs an
 * EC2InstanceHandler over all collected uploads. Unlike the Azure job, disks keep the order in
 * which they were restored.
 */
using System.Collections.Generic;

using DiscUtils;

using TorbeRo.Backup.BackupService.Properties;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Stream;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.VM.DD;

class Ec2RestoreJob : VirtualMachineRestoreBase {
    readonly Ec2Client _ec2Agent;
    /// <summary>
    /// Filled in restore order and handed as a whole to EC2InstanceHandler in FinishRestore.
    /// </summary>
    protected readonly List<Ec2DiskUpload> Ec2Disks = new List<Ec2DiskUpload>();
    public Ec2RestoreJob(RestoreVirtualMachinesToCloudPlan plan) : base(plan) {
        _ec2Agent = new Ec2Client(new ClientConfigFactory(), RestorePlan.RestoreToEC2);
    }

    protected override void OnBeforeRestore() {
        _ec2Agent.GetSettings(false).SetChunkSize(-1);
    }

    protected override void RestoreDisk(VirtualDisk disk, string diskName) {
        // Both tags are overwritten for each disk, so after the last disk they hold its name;
        // FinishRestore then replaces the name tag with the version name.
        RestorePlan.RestoreToEC2.InstancePlanTag = diskName;
        RestorePlan.RestoreToEC2.InstanceNameTag = diskName;
        Logger.Info(Resource.strStartCheckingOsDisk);

        // The first flag is true unless the restore type is SingleVolume; the second is always
        // false.
        var upload = new Ec2DiskUpload(new DiskContentStream(disk.Content, diskName, disk.Geometry, null), _ec2Agent,
            RestorePlan.RestoreToEC2.EC2RestoreType != RestoreToEC2Args.EC2RestoreTypeEnum.SingleVolume, false);
        Ec2Disks.Add(upload);
        // SetProgressDescription serves as the progress callback for the upload.
        DiskUploadTask uploadTask = new DiskUploadTask(upload, PlanConnection, SetProgressDescription);
        Runner.Add(uploadTask);
    }
    protected override void FinishRestore(string versionName) {
        RestorePlan.RestoreToEC2.InstanceNameTag = versionName;
        Status().Save(ExecutionStatus.Running);
        Logger.Info(Resource.strCreateVirtualMachineStart);
        // The base class calls this only when no upload job failed and the run was not cancelled,
        // so every upload in Ec2Disks is complete here.
        Runner.Add(new EC2InstanceHandler(Ec2Disks, _ec2Agent, UpdateMessage));
        Status().Description = string.Empty;
        Runner.RunAll();
        Logger.Info(Resource.strCreateVirtualMachineEnd);
    }

    void UpdateMessage(string message) {
        Status().Description = message;
        Status().SaveAlways();
    }
}
