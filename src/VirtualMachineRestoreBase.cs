/*
 * Runs the restore flow shared by the cloud virtual machine restore jobs; subclasses supply
 * OnBeforeRestore, RestoreDisk and FinishRestore. RunBackupWork checks VM support on simple-backup
 * connections, sets the decryption password, then finds the host, the VM and the version for the
 * requested point in time, each lookup throwing when it comes back empty. It selects the disk
 * image files and checks their count against Azure or Google machine limits. Each file is opened
 * and handed to RestoreDisk, which queues tasks on the shared Runner. After RunAll, FinishRestore
 * is called only when nothing failed and the run was not cancelled. Upload callbacks update the
 * shared Status object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using DiscUtils;

using TorbeRo.Base;
using TorbeRo.Base.Arguments;
using CbfsDriver;
using TorbeRo.Client.SG.Manager;
using TorbeRo.Client.SG.MBS;
using TorbeRo.CommonPC.MBS.File;
using TorbeRo.Backup.BackupService.Properties;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Application;
using TorbeRo.Backup.Engine.BackupBrowser.VM;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Stream;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.ExtensionMethods;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Backup.VM.DD;
using TorbeRo.Backup.VM.Restore;

internal abstract class VirtualMachineRestoreBase : CloudRestoreEngine {
    /// <summary>
    /// The same plan object as the one given to the base class, kept with its concrete type.
    /// </summary>
    protected RestoreVirtualMachinesToCloudPlan RestorePlan;
    HostConnection _hostConnection;

    public VirtualMachineRestoreBase(RestoreVirtualMachinesToCloudPlan plan) : base(plan) {
        RestorePlan = plan;
        Status().Save(ExecutionStatus.Initializing);
    }

    protected override void RunBackupWork() {
        // The VM support check applies only to simple-backup connections; MS SQL and Exchange
        // plans read it through an adapter over the SGConnection, other plans cast directly to
        // DedupConnection, and either cast throws if the connection has another type.
        if (SupportChecker.IsSimpleBackup(PlanConnection)) {
            if ((EnvironmentInfo.IsMsSqlOrExchangePlan() && !new DedupConnectionAdapter((SGConnection) PlanConnection).IsSupportVM) ||
                (!EnvironmentInfo.IsMsSqlOrExchangePlan() && !((DedupConnection) PlanConnection).IsSupportVM))
                throw new NotSupportedException(Resource.strNotSupportVM);
        }

        // Runs before any connection or disk work, so subclass settings are in place when uploads
        // are built.
        OnBeforeRestore();

        // Written to the application-wide settings rather than to this job, so anything else
        // reading those settings sees this password.
        AppHost.GetInstance().GetSettings().AdvancedOptions.DecryptionPassword = RestorePlan.EncryptionPassword;

        PrepareBackup();

        // Must precede the disk loop, because RestoreDisk adds tasks to Runner.
        EnsureRunner();

        // Hyper-V hosts use the factory, all other hosts HostConnection.Create; the flag is true
        // unless the connection is restore-only.
        _hostConnection = RestorePlan.HostType == HostType.HyperV
            ? HostConnectionFactory.Create(PlanConnection, !PlanConnection.IsRestoreOnly)
            : HostConnection.Create(PlanConnection, !PlanConnection.IsRestoreOnly);

        VmHostInfo vmHost = _hostConnection.GetHost(RestorePlan.HostName);
        if (vmHost == null) {
            throw new Exception(string.Format(Resource.strNoBackupsForHost,
                RestorePlan.HostName,
                _hostConnection.GetConnection().ID,
                _hostConnection.GetConnection().BackupPrefix));
        }
        VmInfo vmData = vmHost.GetVMData(RestorePlan.VmName);

        if (vmData == null) {
            throw new Exception(string.Format(Resource.strNoBackupsForVMOnHost, RestorePlan.HostName,
                _hostConnection.GetConnection().ID, _hostConnection.GetConnection().BackupPrefix, RestorePlan.VmName));
        }
        BrowserItem vmVersion = vmData.GetVersion(RestorePlan.PointInTime);
        if (vmVersion == null) {
            throw new Exception(
                string.Format(Resource.strVMVersionNotFound, RestorePlan.HostName, RestorePlan.VmName, RestorePlan.PointInTimeUTC));
        }

        // Materialised once, so the count checks and the restore loop see the same files.
        List<VMFile> vmFiles = GetVMFilesToRestore(vmVersion).ToList();
        if (vmFiles == null || !vmFiles.Any()) {
            throw new DiskImageFatalException(Resource.strNofVMFilesInVersion);
        }

        #region AzurePrep
        // One disk is not counted as a data disk. Example: with MaxDataDiskCount 4, five files
        // give 4 > 4, which passes, and six files give 5 > 4, which throws. If the size is not
        // found or its count does not parse, the check is skipped.
        if (vmFiles.Count > 1
            && RestorePlan.DiskImageRestoreType == DiskImageRestoreTypeEnum.RestoreToAzureVM) {
            var conn = new AzureRestoreClient(new ClientConfigFactory(), RestorePlan.RestoreToAzure);
            var vmSize =
                 conn.GetClient().GetVMSizeList(RestorePlan.RestoreToAzure.Location, null).value
                     .FirstOrDefault(sz => sz.Name == RestorePlan.RestoreToAzure.VMSize);
            int dataDisks = 0;
            if (vmSize != null && int.TryParse(vmSize.MaxDataDiskCount, out dataDisks)) {
                if (vmFiles.Count - 1 > dataDisks) {
                    throw new Exception(string.Format(Resource.AzureMaximumDisksCount, dataDisks));
                }
            }
        }
        #endregion AzurePrep

        #region GooglePrep
        // Only the Instance restore type is checked, and every file counts, including the boot
        // disk. Example: with maximumPersistentDisks 4, four files pass and five throw.
        if (vmFiles.Count > 1
            && RestorePlan.DiskImageRestoreType == DiskImageRestoreTypeEnum.RestoreToGoogleVM
            && RestorePlan.RestoreToGCE.GCERestoreType == RestoreToGCEArgs.GCERestoreTypeEnum.Instance) {
            var conn = new GceRestoreClient(new ClientConfigFactory(), RestorePlan.RestoreToGCE);
            var vmSize =
                 conn.GetClient().GetVMSizeList(RestorePlan.RestoreToGCE.Zone, null)
                     .FirstOrDefault(sz => sz.id == RestorePlan.RestoreToGCE.MachineType);
            if (vmSize != null && vmFiles.Count > vmSize.maximumPersistentDisks) {
                throw new Exception(string.Format(Resource.GoogleMaximumDisksCount, vmSize.maximumPersistentDisks));
            }
        }
        #endregion GooglePrep

        var keyProvider = new EncryptionKeyProvider(RestorePlan.EncryptionPassword);
        // The locator receives every file of the version, while only the files in vmFiles are
        // restored.
        var filesProvider = new DiskFileLocator(Connection(), keyProvider, vmVersion.GetFiles().ToList(),
            CancelToken, RestorePlan.SkipLostRevisions);

        // The finally block clears the description even when opening or restoring a disk throws;
        // the exception still propagates.
        try {
            foreach (var diskFile in vmFiles) {
                RestoreVmFile(diskFile, filesProvider);
            }
        }
        finally {
            Status().Description = string.Empty;
            Status().SaveAlways();
        }
       
        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.PreparingConfig);

        // Runs the tasks queued by RestoreDisk; if the run was cancelled, no final status is saved
        // here.
        Runner.RunAll();
        if (CancelToken == null || !CancelToken.Cancelled) {
            if (!Runner.GetFailedJobs().Any()) {
                FinishRestore(vmVersion.GetRestorePoint().GetName());
                // Failed jobs are checked again after FinishRestore, which adds its own tasks to
                // the same Runner; then an interrupted state gives Canceled, and otherwise the
                // status is Done.
                Status().Save(Runner.GetFailedJobs().Any()
                    ? ExecutionStatus.Error
                    : IsInterruptedState()
                        ? ExecutionStatus.Canceled
                        : ExecutionStatus.Done);
            }
            else {
                Status().Save(ExecutionStatus.Error);
            }
        }
    }

    IEnumerable<VMFile> GetVMFilesToRestore(BrowserItem vmVersion) {
        IEnumerable<VMFile> vmFiles = null;

        // For Hyper-V, the snapshot is the one named in the plan or, if none is named, the one
        // recorded at backup time. Only disk image files whose unslashed history path matches a
        // snapshot disk path, ignoring case, are kept.
        if (RestorePlan.HostType == HostType.HyperV) {
            var hvBackupData = vmVersion.LoadJsonData<HyperVBackupData>();
            if (hvBackupData == null) {
                throw new Exception(Resource.strNoHyperVBackupData);
            }
            if (hvBackupData.Snapshots == null) {
                throw new DiskImageFatalException(Resource.strHyperVSnapshotConfigNotFound);
            }
            var snapshotId = string.IsNullOrEmpty(RestorePlan.SnaphotId)
                ? hvBackupData.Snapshots.GetRunAtBackupTime()
                : RestorePlan.SnaphotId;

            var hvSnapshot = hvBackupData.Snapshots.FindSnapshot(snapshotId);
          
            // An empty snapshot id or a snapshot that cannot be found both end the restore.
            if (string.IsNullOrEmpty(snapshotId) || hvSnapshot == null) {
                throw new Exception(Resource.strNoSnapshotForHVVMVersion);
            }

            vmFiles = vmVersion.GetFiles()
                .Where(IsDiskImgExt)
                .Where(vmf => hvSnapshot.Disks.Any(d => BackupPathHelper.Unslash(vmf.HistoryPath).ToLowerInvariant() == d.Path.ToLowerInvariant()));
        }
        else {
            // For other host types, every disk image file in the version is restored.
            vmFiles = vmVersion.GetFiles().Where(IsDiskImgExt);
        }
        return vmFiles;
    }

    protected virtual void OnBeforeRestore() {
    }

    void RestoreVmFile(VMFile diskFile, DiskFileLocator filesProvider) {
        // The unslashed path serves both as the key for opening the disk and as the name given to
        // RestoreDisk.
        var diskName = BackupPathHelper.Unslash(diskFile.HistoryPath);

        var disk = BlockUploadStreamFactory.OpenDisk(diskName, filesProvider);

        if (disk == null) {
            throw new DiskImageFatalException(string.Format(Resource.strDiskNotFound, diskName));
        }
        RestoreDisk(disk, diskName);

    }

    protected void SetProgressDescription(string prefix) {
        // Locking on the Status object serialises description writes from concurrent upload
        // callbacks.
        lock (Status()) {
            Status().Description = prefix;
            Status().SaveAlways();
        }
    }

    protected override BackupObjectTypes GetBackupObjectType() {
        // Returned for every host type, Hyper-V included.
        return BackupObjectTypes.VMWare;
    }

    // The VM backups record every file as VMFileType.File (VirtualMachineBackupBase.AddFileToResult), so a
    // disk is also known by its extension.
    internal static bool IsDiskImgExt(VMFile file) {
        // Example: a VMFileType.File entry whose path ends in ".VHDX" is lowered to ".vhdx" and
        // counts as a disk.
        return file.VMFileType == VMFileType.VHD || file.VMFileType == VMFileType.VHDX || new[] { ".vhd", ".vhdx" }.Contains(Path.GetExtension(file.HistoryPath).ToLowerInvariant());
    }

    /// <summary>
    /// Receives the restore point name, and is called only after all queued tasks have run with no
    /// failures and no cancellation.
    /// </summary>
    protected abstract void FinishRestore(string versionName);

    /// <summary>
    /// Called once per selected disk, in file order; filePath is the unslashed history path.
    /// </summary>
    protected abstract void RestoreDisk(VirtualDisk disk, string filePath);
}
