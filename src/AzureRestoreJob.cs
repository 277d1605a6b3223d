/*
 * Restores backed-up virtual machine disks to Azure. For each disk the base class opens,
 * RestoreDisk builds an AzureDiskUpload, queues its upload task on the shared Runner and records
 * the upload in _queue. A disk whose file systems contain a given resource path is moved to the
 * front of both. After the base class has run every upload without failure, FinishRestore runs a
 * finalize task over the ordered queue with the same client and saves status Done. UpdateMessage
 * writes progress text into the saved status.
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

class AzureRestoreJob :
    VirtualMachineRestoreBase {
    readonly AzureRestoreClient _azureAgent;
    /// <summary>
    /// Ordered list handed to AzureFinalizeTask; an OS disk sits at index 0, and the other disks
    /// follow in the order they were restored.
    /// </summary>
    readonly List<AzureDiskUpload> _queue = new List<AzureDiskUpload>();
    public AzureRestoreJob(RestoreVirtualMachinesToCloudPlan plan)
        : base(plan) {
        // The plan must also be a RestoreDiskImagePlanBase for this cast to succeed; otherwise the
        // constructor throws InvalidCastException.
        _azureAgent = new AzureRestoreClient(new ClientConfigFactory(), ((RestoreDiskImagePlanBase) plan).RestoreToAzure);
    }

    protected override void OnBeforeRestore() {
        _azureAgent.GetStorageClient(false).SetChunkSize(-1);
    }

    protected override void FinishRestore(string versionName) {
        Status().Save(ExecutionStatus.Running);
        Logger.Info(Resource.strCreateVirtualMachineStart);
        // The base class calls this only when the cancel token is not set and Runner reports no
        // failed jobs, so every upload in _queue has finished.
        Runner.Add(new AzureFinalizeTask(_queue, _azureAgent, UpdateMessage));
        Status().Description = string.Empty;
        Runner.RunAll();
        Status().Save(ExecutionStatus.Done);
        Logger.Info(Resource.strCreateVirtualMachineEnd);
    }

    protected override void RestoreDisk(VirtualDisk disk, string diskName) {
        RestorePlan.RestoreToAzure.InstancePlanTag = RestorePlan.Name;
        RestorePlan.RestoreToAzure.InstanceNameTag = Plan().GetActualConnection().BackupPath + Resource.strWinsdskexevdsk;

        // True for every restore type except AzureBlob; the same value is passed for both flags of
        // the upload.
        var createVm = RestorePlan.RestoreToAzure.AzureRestoreType !=
                           RestoreToAzureArgs.AzureRestoreTypeEnum.AzureBlob;

        Logger.Info(Resource.strStartCheckingOsDisk);
        // The third argument, false, is the result when no file system yields one; each file
        // system reports whether the resource path exists.
        var isOsDisk = ResultHelper.FindInFileSystems<bool>(disk, fs => {
            var exists = fs.Exists(Resource.strint_swsOcotwrimlfex);
            return new ResultHelper.ExistsResult<bool>(exists, exists);
        }, false);
        Logger.Info(Resource.strCheckingOsDisk);

        var upload = new AzureDiskUpload(new DiskContentStream(disk.Content, diskName, disk.Geometry, null), _azureAgent, createVm, createVm);
        DiskUploadTask uploadTask = new DiskUploadTask(upload, PlanConnection, UpdateMessage);
        // An OS disk goes to index 0 of _queue and is added to Runner at 0, ahead of disks already
        // queued; a later OS disk would take the front instead.
        if (isOsDisk) {
            _queue.Insert(0, upload);
            Runner.Add(uploadTask, 0);
            return;
        }
        _queue.Add(upload);
        Runner.Add(uploadTask);
    }

    void UpdateMessage(string message) {
        Status().Description = message;
        Status().SaveAlways();
    }
}
