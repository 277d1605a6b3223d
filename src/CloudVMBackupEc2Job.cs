/*
 * Runs one backup of the EC2 instance whose id comes from Ec2ApiClient.GetInstanceId, as a
 * CloudBackupEngine job. RunBackupWork drives the whole run in this order: take the global plan
 * mutex, pick the local disks, make shadow copies, create EBS snapshots and wait for them, and
 * optionally register an AMI. It then optionally dumps NTFS MFT metadata into a shared folder,
 * uploads that folder and an XML metadata record, and applies AMI and snapshot retention by
 * reading older metadata records back. The cloudVMBackupEC2Data field collects instance details,
 * disks, snapshot ids and the image id as the run goes, and later steps and the event log message
 * read it. Shadows and the shared folder are released in a finally block whichever step fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.DiskImage.EC2;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Base;
using TorbeRo.S3Client.EC2.XmlSyntax;

internal class CloudVMBackupEc2Job : CloudBackupEngine
{
    /// <summary>
    /// The plan this job was built from. Its settings choose the volumes, AMI creation, the MFT
    /// dump, compression, encryption and both retention rule sets.
    /// </summary>
    private CloudVMBackupEC2Plan VMBackupEC2Plan { get; set; }
    private Ec2Client ec2ClientFactory;
    /// <summary>
    /// Region endpoint built once in the constructor and passed to every EC2 call of this job.
    /// </summary>
    private Ec2Connection EC2ClientConnection;
    private Ec2ApiClient ec2;
    /// <summary>
    /// Upload options built in PrepairBackup. UploadToS3 changes them again, turning encryption off
    /// before it sends the metadata record.
    /// </summary>
    protected BackupFileSettings settings;
    private BackupEngine downloader;
    /// <summary>
    /// Created on first use by EnsureRestoreClient and used by DownloadEntry. Dispose releases it
    /// when it exists.
    /// </summary>
    protected BlockLevelUploader restoreClient;
    /// <summary>
    /// Holds a mutex only while this job owns it, so Dispose never releases a mutex it did not
    /// acquire.
    /// </summary>
    private Mutex backupPlanMutex;
    /// <summary>
    /// Stays null until RunBackupWork starts, which GetEventLogMessage allows for.
    /// </summary>
    private CloudVMBackupEC2Data cloudVMBackupEC2Data = null;

    public CloudVMBackupEc2Job(CloudVMBackupEC2Plan backupPlan)
        : base(backupPlan)
    {
        VMBackupEC2Plan = backupPlan;
        // The client factory takes the plan's EC2Args, and the endpoint uses the region named
        // there, so all calls of this job go to that one region.
        ec2ClientFactory = new Ec2Client(new ClientConfigFactory(), VMBackupEC2Plan.EC2Args);
        ec2 = ec2ClientFactory.CreateApiClient();
        EC2ClientConnection = ec2ClientFactory.GetEndpointBuilder().SetRegionName(VMBackupEC2Plan.EC2Args.RegionName).Build();
    }

    private void PrepairBackup(string backupPath)
    {
        // A zero timeout makes the acquire fail at once when another system image backup plan
        // holds the mutex; the job does not wait for it.
        backupPlanMutex = MutexHelper.CreateGlobalMutex(Engine.BackupPlanMutexName);
        if (!MutexHelper.TryAcquireMutexOwnership(backupPlanMutex, 0))
        {
            // Not owned, so not released at Dispose.
            backupPlanMutex = null;
            throw new StoreException(Resources.errorAnotherSystemImageBackupPlanIsRunning);
        }

        PlanConnection.BackupPath = backupPath;

        // Base preparation runs after the mutex is owned, so a second concurrent plan fails before
        // touching any state.
        PrepareBackup();

        // Changes application-wide settings, not only this job's: synchronous file transfer is
        // turned off and the byte encoder is enabled.
        AppHost.GetInstance().GetSettings().AdvancedOptions.UseSynchronousTransferForFiles = false;
        ByteEncoder.Enable(true);

        // Differential and VSS differential upload are forced off and simple mode is disabled; the
        // remaining options are copied from the plan.
        settings = CreateBackupOptions();
        settings.IsSimple = false;
        settings.UseVSSForDifferentialUpload = false;
        settings.UseDifferentialUpload = false;
        settings.UseCompression = VMBackupEC2Plan.UseCompression;
        settings.StorageClass = VMBackupEC2Plan.StorageClass;
        settings.UseServerSideEncryption = VMBackupEC2Plan.UseServerSideEncryption;
        settings.SSEKMSKeyID = VMBackupEC2Plan.SSEKMSKeyID;
        settings.UseAzureArchive = VMBackupEC2Plan.UseAzureArchive;
        settings.UseAzureCool = VMBackupEC2Plan.UseAzureCool;
        settings.UseBlockLevelUpload = VMBackupEC2Plan.UseBlockLevelUpload;

        PlanConnection.SetBackupOptions(true, settings);

        // The upload queue reports into this plan's history and status. The connectivity handler
        // lets the job wait while the connection is down.
        UploadManager = new UploadQueue(Plan().ID, History, Status());
        UploadManager.SetTestMode(false);
        UploadManager.AddConnectivityChangedHandler(new EventHandler(ConnectivityChanged));

        AddPausedHandler(new EventHandler(OnPaused));
        AddResumedHandler(new EventHandler(OnResumed));

        // Compressing is the status this job shows for most of its work, including snapshot and
        // upload phases.
        Status().Save(ExecutionStatus.Compressing);

        downloader = new BackupEngine(settings, Transfer, Plan().ID, CancelToken);
    }

    void OnPaused(object sender, EventArgs e)
    {
        UploadManager.Pause();
    }

    void OnResumed(object sender, EventArgs e)
    {
        // Resuming puts the status back to Compressing before the queue restarts.
        Status().Save(ExecutionStatus.Compressing);
        UploadManager.Resume();
    }

    public override void Dispose()
    {
        // Base resources go first, then the restore client, then the mutex. The mutex field is
        // non-null only when this job acquired it.
        base.Dispose();
        if (restoreClient != null)
        {
            restoreClient.Dispose();
        }
        if (backupPlanMutex != null)
        {
            backupPlanMutex.ReleaseMutex();
            backupPlanMutex.Dispose();
        }
    }

    protected override void RunBackupWork()
    {
        // A fresh record per run, so nothing from an earlier run ends up in this run's metadata.
        cloudVMBackupEC2Data = new CloudVMBackupEC2Data();

        string instanceId = Ec2ApiClient.GetInstanceId(CancelToken);
        Logger.Debug("CloudVMBackupEC2Task Start {0}", instanceId);

        var reservations = ec2.DescribeInstances(EC2ClientConnection, new string[] { instanceId }, null);
        // The instance is described before the mutex is taken. InstanceDetails stays null if no
        // reservation holds an instance with that id.
        cloudVMBackupEC2Data.InstanceDetails = reservations.SelectMany(InstanceSelector).FirstOrDefault(g => g.instanceId == instanceId);

        // Throws when another plan holds the mutex, before any shadow or snapshot is made.
        PrepairBackup(instanceId);
        PlanConnection.BackupPath = instanceId;

        List<DiskImageDisk> scsiDiskInfo = BlockUploadStreamFactory.GetDisks();

        // With no volumes in the plan, every disk is backed up. Otherwise only disks whose id
        // equals a DiskId in the plan are kept, in plan order. Entries without a DiskId or without
        // a matching disk are skipped, and a DiskId listed twice adds its disk twice.
        if (VMBackupEC2Plan.VolumesEc2 == null || VMBackupEC2Plan.VolumesEc2.Length == 0)
        {
            cloudVMBackupEC2Data.Disks = scsiDiskInfo.Select(SelectDisk).ToArray();
        }
        else
        {
            List<DiskImageDisk> diskinfo = new List<DiskImageDisk>();
            List<DiskInfoCommunication> disks = new List<DiskInfoCommunication>();
            foreach (var volume in VMBackupEC2Plan.VolumesEc2)
            {
                var selectedVolume = scsiDiskInfo.FirstOrDefault(d => volume.DiskId != null&& d.GetDiskId() == volume.DiskId.GetValueOrDefault());

                if (selectedVolume != null)
                {
                    diskinfo.Add(selectedVolume);
                    disks.Add(selectedVolume.ToDiskinfoDto());
                }
            }

            // The list is replaced so that shadow creation, the MFT dump and the finally block all
            // see only the selected disks.
            scsiDiskInfo = diskinfo;
            cloudVMBackupEC2Data.Disks = disks.ToArray();
        }

        string sharedFolderPath = null;
        try
        {
            // Order matters here. Shadows come before snapshots, and snapshots must complete
            // before the AMI that references them. The metadata uploaded by UploadToS3 holds the
            // snapshot and image ids that Cleanup reads back in later runs.
            CreateShadows(scsiDiskInfo);
            this.cloudVMBackupEC2Data.Snapshots = CreateSnapshots(instanceId, cloudVMBackupEC2Data.Disks);
            WaitForSnapshotCompleted(cloudVMBackupEC2Data.Snapshots);

            CreateImage(cloudVMBackupEC2Data.Snapshots);

            sharedFolderPath = SaveBitLockerMetafile(scsiDiskInfo, instanceId);
            UploadToS3(sharedFolderPath, cloudVMBackupEC2Data);
            // Cleanup runs after this run's upload, so this run's metadata version is counted
            // among the versions that retention looks at.
            Cleanup();

            DeleteOldVersions();
        }
        finally
        {
            Logger.Debug("ReleseShadow: 6c1fd5d6-1388-4a63-8cde-e64c57ebca38");
            // ReleseShadow is called for every selected disk, including disks whose shadow step
            // was never reached because of an earlier failure.
            foreach (var disk in scsiDiskInfo)
            {
                disk.ReleseShadow();
            }

            // An empty path means no MFT dump was made, either because UploadDump is off or
            // because the failure came before SaveBitLockerMetafile returned.
            if (!string.IsNullOrEmpty(sharedFolderPath))
            {
                Logger.Debug("DeleteShared: 3beb4aeb-25d7-476d-8883-569d7c301ea0");
                ArchiveStore.DeleteShared(sharedFolderPath, true);
            }
        }
    }

    protected override List<BrowseItem> GetDeleteCommands(HistoryComparer history, RetentionPolicy policy)
    {
        // File history retention for this plan reuses the snapshot retention settings, not the AMI
        // ones.
        BackupPlanSettings retentionSettings = new BackupPlanSettings();
        retentionSettings.RetentionDeleteLastVersion = VMBackupEC2Plan.SnapshotsRetentionDeleteLastVersion;
        retentionSettings.RetentionNumberOfVersions = VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions;
        retentionSettings.RetentionTime = VMBackupEC2Plan.SnapshotsRetentionTime;

        RetentionTask retentionTask = new RetentionTask(retentionSettings, history, GetPlanMutex());
        retentionTask.SetCancelable(CancelToken);

        return CollectDeleteItems(retentionTask);
    }

    private void DownloadEntry(string metafilePath, BackupVersion version, Stream target)
    {
        BackupMetafileDownload download = new BackupMetafileDownload(metafilePath, target, MftDumpFormat.MFTHeader, version, version.CompressedSize);

        // Restore quota settings apply only in environments with restore limits; elsewhere the
        // client runs without them.
        if (EnvironmentInfo.IsRestoreLimited())
        {
            restoreClient.SetRestoreAvailable(RestoreAvailable);
            restoreClient.SetRestoreLimit(Limits.RestoreLimit);
            restoreClient.SetCheckLimit(false);
        }

        // Needs restoreClient already created by EnsureRestoreClient. Run processes the queued
        // download before the failure checks below.
        restoreClient.Add(download);
        restoreClient.Run();

        // A failed job rethrows its own error when it has one, and otherwise throws a generic
        // message naming the metafile path.
        if (restoreClient.GetFailedJobs().Contains(download))
        {
            if (download.GetError() != null)
            {
                throw download.GetError();
            }
            throw new Exception(string.Format("Can't download {0}", metafilePath));
        }

        // A download that went past the restore quota is treated as an error, even if it
        // completed.
        if (restoreClient.IsLimitExceeded() && EnvironmentInfo.IsRestoreLimited())
        {
            throw new Exception(string.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.Format(Limits.RestoreLimit)));
        }
    }

    /// <summary>
    /// Creates the restore client once, on first use, and also sets the global decryption password
    /// from the plan.
    /// </summary>
    protected BlockLevelUploader EnsureRestoreClient()
    {
        if (restoreClient == null)
        {
            restoreClient = new BlockLevelUploader(Plan().ID, Plan().GetActualConnection());
            restoreClient.SetStatus(Status());
            restoreClient.SetEncryptionPassword(VMBackupEC2Plan.EncryptionPassword);
            AppHost.GetInstance().GetSettings().AdvancedOptions.DecryptionPassword = VMBackupEC2Plan.EncryptionPassword;
        }

        return restoreClient;
    }

    private void CreateShadows(List<DiskImageDisk> disks)
    {
        // Disks are shadowed one at a time. The status shows the disk being processed and goes
        // back to None after each one. A failure on one disk throws before the later disks are
        // shadowed.
        foreach (DiskImageDisk disk in disks)
        {
            Logger.Debug("Create shadow {0}", disk.GetDiskId());
            Status().Description = string.Format("Creating shadow copy for disk {0}", disk.GetDiskId());
            Status().Save(ExecutionStatus.CreatingVssSnapshot);

            disk.CreateShadow(true, VMBackupEC2Plan.DisableDASDIO, VMBackupEC2Plan.VSSProviderID, VMBackupEC2Plan.UsePersistentVss);

            Status().Description = string.Empty;
            Status().Save(ExecutionStatus.None);
        }
    }

    private CloudVMBackupEC2SnapshotData[] CreateSnapshots(string instanceId, DiskInfoCommunication[] allDisks)
    {
        Status().Description = "Creating snapshots";
        Status().Save(ExecutionStatus.Compressing);

        // First() throws InvalidOperationException when the response has no reservation at all. A
        // reservation without the instance gives the explicit error below.
        var reservations = ec2.DescribeInstances(EC2ClientConnection, new string[] { instanceId }, CancelToken);

        var instanceDetails = reservations.First().instances.FirstOrDefault(i => i.instanceId == instanceId);
        if (instanceDetails == null)
        {
            throw new Exception(string.Format("Can't find instance {0}", instanceId));
        }

        Logger.Debug("Convert data");
        // Select is lazy, so each CreateSnapshotInfo call, and with it each CreateSnapshot
        // request, runs only when ToArray enumerates at the return, after the status text has been
        // cleared. Mappings that match no selected disk yield null, and IsCreated drops them.
        var allSnapshots = instanceDetails.blockDeviceMappings.Select(req => CreateSnapshotInfo(allDisks, req))
                                                              .Where(IsCreated);

        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.Compressing);

        return allSnapshots.ToArray();
    }

    /// <summary>
    /// Maps an EC2 device name to a selected disk's id. "/dev/sda1" means the disk at SCSI target
    /// 0. Any other name uses its last letter's offset from 'a' as the target: "/dev/sdf" gives 'f'
    /// - 'a' = 5, and "/dev/xvdb" gives 1. Null or empty names, and names with no matching disk,
    /// give null.
    /// </summary>
    private Nullable<Guid> GetDiskID(string deviceName, DiskInfoCommunication[] allDisks)
    {
        if (deviceName == "/dev/sda1")
        {
            var diskinfo = allDisks.FirstOrDefault(IsAtScsiTargetZero);
            if (diskinfo != null) return diskinfo.DiskId;
            return null;
        }

        if (!string.IsNullOrEmpty(deviceName))
        {
            var diskinfo = allDisks.FirstOrDefault(dsk => dsk.SCSITargetId == deviceName[deviceName.Length - 1] - 'a');
            if (diskinfo != null) return diskinfo.DiskId;
            return null;
        }

        return null;
    }

    CloudVMBackupEC2SnapshotData CreateSnapshotInfo(DiskInfoCommunication[] allDisks, BlockDeviceMapping req)
    {
        Guid? diskId = GetDiskID(req.deviceName, allDisks);

        // Only volumes that map to a selected disk get a snapshot. The record keeps both the EBS
        // volume id and the local disk id, so restore can pair them.
        if (diskId.HasValue)
        {
            string message = string.Format("Create snapshot {0} {1}", req.ebs.volumeId, req.deviceName);
            Logger.Debug(message);
            Status().Description = message;
            Status().Save(ExecutionStatus.Compressing);

            // The snapshot description carries the plan id and the volume id. VolumeSize is taken
            // from the create response.
            var snap = ec2.CreateSnapshot(EC2ClientConnection, string.Format("Created by TordaFen Backup for plan {0} volume {1}", VMBackupEC2Plan.ID, req.ebs.volumeId), req.ebs.volumeId, CancelToken);

            return new CloudVMBackupEC2SnapshotData
            {
                VolumeId = req.ebs.volumeId,
                DiskId = diskId,
                SnapshotId = snap.snapshotId,
                VolumeSize = snap.volumeSize
            };
        }
        else
        {
            Logger.Debug("Skip volume {0}:{1}", req.ebs.volumeId, req.deviceName);
            return null;
        }
    }

    public void WaitForSnapshotCompleted(CloudVMBackupEC2SnapshotData[] snapshots)
    {
        Status().Description = "Waiting for snapshot creation";
        Status().Save(ExecutionStatus.Compressing);

        // The loop polls once a minute with no timeout, so a snapshot stuck short of "completed"
        // keeps the job waiting until it is cancelled. An empty snapshot array leaves All true and
        // exits after one pass.
        bool allCompleted = false;

        do
        {
            var allSnaps = ec2.DescribeSnapshots(EC2ClientConnection, snapshots.Select(a => a.SnapshotId).ToArray(), CancelToken).ToArray();

            allCompleted = allSnaps.All(IsCompleted);

            // This second describe call feeds only the log line, so the logged states can differ
            // from the ones the completion test used.
            string[] snapshotStates = ec2.DescribeSnapshots(EC2ClientConnection, snapshots.Select(a => a.SnapshotId).ToArray(), CancelToken)
                                         .Select(s => s.snapshotId + " - " + s.status)
                                         .ToArray();
            Logger.Debug("All Snapshots {0}", string.Join(", ", snapshotStates));

            // total is at least 1, so the average below never divides by zero. Progress strings
            // "40%" and "100%" parse to 40 and 100, giving (40 + 100) / 2 = 70 with integer
            // division. An unparseable progress adds nothing to the sum but still counts in total.
            int total = allSnaps.Length > 0 ? allSnaps.Length : 1;
            List<int> progressList = new List<int>();
            foreach (Snapshot one in allSnaps)
            {
                int completeness;
                if (Int32.TryParse(one.progress.Replace("%", string.Empty), out completeness))
                {
                    progressList.Add(completeness);
                }
            }
            Status().Description = string.Format("Waiting for snapeshot creation {0}/{1} {2}%", allSnaps.Count(IsCompleted), total, progressList.Sum() / total);
            Status().Save(ExecutionStatus.Compressing);

            // The sleep comes before the loop test, so even after every snapshot completes the job
            // waits one more minute before leaving.
            Thread.Sleep(TimeSpan.FromMinutes(1));
        }
        while (!allCompleted && !CancelToken.Cancelled);
        // Cancellation ends the wait and fails the run with a fatal error, so no image or upload
        // follows.
        if (CancelToken.Cancelled) throw new DiskImageFatalException(Resources.errorBackupImageStopped);

        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.Compressing);
    }

    private void CreateImage(CloudVMBackupEC2SnapshotData[] snapshots)
    {
        // The snapshots are described here only to log their ids; the image is built from the
        // snapshot data passed in.
        string[] snapshotIds = ec2.DescribeSnapshots(EC2ClientConnection, snapshots.Select(a => a.SnapshotId).ToArray(), CancelToken)
                                  .Select(s => s.snapshotId)
                                  .ToArray();
        Logger.Debug("Snapshots: {0}", string.Join(", ", snapshotIds));

        BlockDeviceMapping rootDevice = cloudVMBackupEC2Data.InstanceDetails.blockDeviceMappings.FirstOrDefault(IsRootVode);
        // An AMI is made only when the plan asks for one and the instance's root device appears
        // among its block device mappings.
        if (rootDevice != null && VMBackupEC2Plan.CreateAMI)
        {
            List<BlockDeviceMapping> mappings = new List<BlockDeviceMapping>();
            // Keeps the non-root mappings whose volume was snapshotted in this run and writes the
            // new snapshot id into each one. This changes the mapping objects inside
            // InstanceDetails, which are serialized later with the metadata record. The root
            // device is left out; CreateImage is given the instance id.
            foreach (BlockDeviceMapping mapping in cloudVMBackupEC2Data.InstanceDetails.blockDeviceMappings)
            {
                foreach (CloudVMBackupEC2SnapshotData snapshot in snapshots)
                {
                    if (mapping.deviceName != rootDevice.deviceName && snapshot.VolumeId == mapping.ebs.volumeId)
                    {
                        mapping.ebs.snapshotId = snapshot.SnapshotId;
                        mappings.Add(mapping);
                        break;
                    }
                }
            }

            Logger.Notice("Create image for instance {0}, volumes: {1}", cloudVMBackupEC2Data.InstanceDetails.instanceId, mappings.Count);

            // Builds a readable summary of the request, used only for the debug log.
            StringBuilder request = new StringBuilder();
            request.Append("CreateImage InstanceId: ").Append(cloudVMBackupEC2Data.InstanceDetails.instanceId).Append(", Plan: ").Append(VMBackupEC2Plan.ID.ToString()).Append(",").Append(" BlockDeviceMappings:");
            int index = 0;
            foreach (BlockDeviceMapping mapping in mappings)
            {
                request.Append(" [").Append(index).Append("] DeviceName: ").Append(mapping.deviceName);
                if (!string.IsNullOrEmpty(mapping.virtualName))
                {
                    request.Append(", VirtualName: ").Append(mapping.virtualName);
                }
                if (mapping.ebs != null)
                {
                    request.Append(", SnapshotId: ").Append(mapping.ebs.snapshotId).Append(", DeleteOnTermination: ").Append(mapping.ebs.deleteOnTermination);
                }
                else
                {
                    request.Append(", no EBS");
                }
                index++;
            }
            Logger.Debug(request.ToString());

            // The image name is the instance id, an underscore and the current UTC time to the
            // second. Images of one instance made in different seconds therefore get distinct
            // names.
            var response = ec2.CreateImage(EC2ClientConnection,
                string.Format("{0}_{1:yyyy-MM-dd_HH-mm-ss}", cloudVMBackupEC2Data.InstanceDetails.instanceId, DateTime.UtcNow),
                string.Format("Created by TordaFen Backup for plan {0}", VMBackupEC2Plan.ID.ToString()),
                cloudVMBackupEC2Data.InstanceDetails.instanceId, mappings.ToArray(), true, CancelToken);
            // The image id goes into the metadata record so a later Cleanup can deregister this
            // image.
            cloudVMBackupEC2Data.ImageId = response.imageId;
            Logger.Notice(string.Format("Image {0} created", response.imageId));
        }

        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.Compressing);
    }

    /// <summary>
    /// Only when the plan's UploadDump is on, writes an MFT metafile for each NTFS volume of the
    /// selected disks into a new, uniquely named shared folder. Otherwise it returns an empty
    /// string. The returned path is this instance's EC2 folder inside that shared folder;
    /// UploadToS3 uploads it and RunBackupWork deletes it.
    /// </summary>
    string SaveBitLockerMetafile(List<DiskImageDisk> allDisks, string instanceId)
    {
        if (VMBackupEC2Plan.UploadDump)
        {
            // A new GUID each run gives every run its own folder name.
            string sharedFolder = string.Concat("SharedMft_", Guid.NewGuid(), AlohaFileSystemHelper.PathSeparator);
            Logger.Debug("Create shared folder " + sharedFolder);

            foreach (var disk in allDisks)
            {
                string message = string.Format("Generate MFT File on {0}", disk.GetDiskId());
                Logger.Debug(message);
                Status().Description = message;
                Status().Save(ExecutionStatus.Compressing);

                foreach (var vol in disk.GetVolumes().Where(IsNTFSVolume))
                {
                    // Each file mirrors the volume's shadow path under the instance id, with
                    // ".mft" appended, and its directory is created first.
                    string fileName = BackupPathHelper.Combine(sharedFolder, instanceId, disk.GetShadowLocalPath(vol, HistoryPathHelper.CloudVMBackupEC2FolderName)) + ".mft";
                    ArchiveStore.CreateDirectory(BackupPathHelper.GetDirectory(fileName), false);

                    // The metafile writer wraps the volume's shadow stream. The snapshot stream is
                    // created with Ownership.None, so disposing it leaves the writer to its own
                    // using block.
                    using (DiscUtils.Streams.SparseStream shadowStream = disk.GetBitLockerShadowStream(vol))
                    using (MetafileWriterStream bitlockerStream = new MetafileWriterStream(fileName, shadowStream))
                    using (DiscUtils.Streams.SnapshotStream snapshotStream = new DiscUtils.Streams.SnapshotStream(bitlockerStream, DiscUtils.Streams.Ownership.None))
                    {
                        Logger.Debug("MFT Saved to {0}", fileName);

                        snapshotStream.Snapshot();
                        // The first 4096 bytes hold the NTFS boot sector, from which the BIOS
                        // parameter block is parsed.
                        byte[] boot = new byte[4096];
                        Utils.ReadWholeArray(snapshotStream, boot, boot.Length);

                        DiscUtils.Ntfs.BiosParameterBlock biosParameterBlock = DiscUtils.Ntfs.BiosParameterBlock.FromBytes(boot, 0);
                        if (NtfsFileSystemExtensions.IsValidBPB(biosParameterBlock, snapshotStream.Length))
                        {
                            // Byte offsets are cluster numbers times cluster size: MftCluster
                            // 786432 with 4096-byte clusters gives byte 3221225472. checked turns
                            // an overflow into an OverflowException. The size covers 24 MFT
                            // records, for example 24 × 1024 = 24576 bytes.
                            long mftStart = checked(biosParameterBlock.MftCluster * biosParameterBlock.BytesPerCluster);
                            long mftMirrorStart = checked(biosParameterBlock.MftMirrorCluster * biosParameterBlock.BytesPerCluster);
                            int mftSize = checked(biosParameterBlock.MftRecordSize * 24);
                            byte[] data = new byte[mftSize];

                            // Both reads land in the same buffer, which is not used afterwards.
                            // They serve only to pass the MFT start and its mirror through the
                            // underlying streams.
                            snapshotStream.Position = mftStart;
                            Utils.ReadWholeArray(snapshotStream, data, mftSize);
                            snapshotStream.Position = mftMirrorStart;
                            Utils.ReadWholeArray(snapshotStream, data, mftSize);
                        }

                        // Mounting NTFS over the snapshot stream reads the file system through the
                        // same metafile writer.
                        using (var fs = new DiscUtils.Ntfs.NtfsFileSystem(snapshotStream))
                        {
                            // Reading the MFT file whole makes the metafile stream save it.
                            using (var mountedFile = fs.OpenFile(@"$MFT", FileMode.Open))
                            {
                                byte[] tmpDataBuffer = new byte[mountedFile.Length];
                                int tmpTotalRead = 0;

                                {
                                    // Keeps reading until Read returns 0, moving the offset
                                    // forward so each call fills the rest of the buffer.
                                    int read = mountedFile.Read(tmpDataBuffer, 0, tmpDataBuffer.Length - tmpTotalRead);
                                    while (read > 0)
                                    {
                                        tmpTotalRead += read;
                                        read = mountedFile.Read(tmpDataBuffer, tmpTotalRead, tmpDataBuffer.Length - tmpTotalRead);
                                    }
                                }

                            }

                            fs.DumpMFTWithAttributes(null, MftDumpFormat.MFTHeader);
                        }

                    }

                }
            }

            Status().Description = string.Empty;
            Status().Save(ExecutionStatus.Compressing);

            return BackupPathHelper.Combine(sharedFolder, instanceId, HistoryPathHelper.CloudVMBackupEC2FolderName);
        }

        return string.Empty;
    }

    /// <summary>
    /// Uploads the dump folder first and then the XML metadata record. The metadata is sent only
    /// when the job was not interrupted and every dump file reached storage. With UploadDump off,
    /// allDumpFilesUploaded stays true.
    /// </summary>
    private void UploadToS3(string sharedFolderName, CloudVMBackupEC2Data metadata)
    {
        Status().Description = "Uploading metadata";
        Status().Save(ExecutionStatus.UploadingMetadata);

        using (BackupSession client = CreateSearch(settings, base.IsGfsJobSelected, null))
        {
            bool allDumpFilesUploaded = true;

            if (VMBackupEC2Plan.UploadDump && !string.IsNullOrEmpty(sharedFolderName))
            {
                client.BackupFile(new FileUploadItem(sharedFolderName, BuildBackupPath(false, BackupPathHelper.GetZipToRestoreName(sharedFolderName)), CancelToken), false);
                // Saving the plan in the cloud and uploading history are skipped once the engine
                // reports an interruption.
                if (InterruptedReason == EngineInterruptedReason.None) ShouldSavePlanInCloud();

                UploadManager.WaitForCompletion();
                if (InterruptedReason == EngineInterruptedReason.None) UploadManager.UploadHistory();

                allDumpFilesUploaded = AllFilesUploaded();
            }

            if (InterruptedReason == EngineInterruptedReason.None)
            {
                if (allDumpFilesUploaded)
                {
                    Logger.Info("Upload metadata");

                    string tempMetadataPath = BackupPathHelper.GetTempPath();
                    // The metadata is written to a temp file with its UTC time set, then uploaded
                    // under the EC2 folder with the metafile name that Cleanup later looks up.
                    SerializeHelper<CloudVMBackupEC2Data>.ToXml(tempMetadataPath, metadata, null, false);
                    new BackupMetadataFile(tempMetadataPath).SetFileUtcTimes(DateTime.UtcNow);

                    // Encryption is turned off for the metadata record, and the changed settings
                    // are pushed to the connection. settings stays changed for the rest of the
                    // job.
                    settings.UseEncryption = false;
                    PlanConnection.SetBackupOptions(true, settings);
                    client.BackupFile(new FileRequest(tempMetadataPath, BuildBackupPath(true, CloudVMBackupEC2Data.GetMetafileName), CancelToken), false);

                    UploadManager.WaitForCompletion();
                    UploadManager.UploadHistory();
                    try
                    {
                        // A failure to delete the temp file is only logged, so it never fails the
                        // backup.
                        DiskFileManager.Delete(tempMetadataPath);
                    }
                    catch (Exception e)
                    {
                        Logger.Warning("File.Delete Failed:{0}", e);
                    }
                }
            }
        }


        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.Compressing);
    }

    /// <summary>
    /// With inEc2Folder true and "a", the result is the EC2 folder name, the path separator, then
    /// "a". With false and null, the result is an empty string.
    /// </summary>
    public static string BuildBackupPath(bool inEc2Folder, string additionalPath = null)
    {
        StringBuilder path = new StringBuilder();

        if (inEc2Folder)
        {
            path.Append(HistoryPathHelper.CloudVMBackupEC2FolderName);
            path.Append(AlohaFileSystemHelper.PathSeparator);
        }

        if (!string.IsNullOrEmpty(additionalPath))
        {
            path.Append(additionalPath);
        }

        return path.ToString();
    }

    /// <summary>
    /// Calls waitCondition about every five minutes while checking for cancellation every five
    /// seconds. verifyStarted begins one interval in the past, so the first check happens on the
    /// first pass or right after the first sleep. Cancellation throws DiskImageFatalException.
    /// </summary>
    protected void WaitUntil(WaitCondition waitCondition)
    {
        TimeSpan intervalVerify = TimeSpan.FromMinutes(5);
        DateTime verifyStarted = DateTime.Now - intervalVerify;
        bool finished = false;
        while (!CancelToken.Cancelled && !finished)
        {
            if ((DateTime.Now - verifyStarted) > intervalVerify)
            {
                finished = waitCondition();
                verifyStarted = DateTime.Now;
            }
            Thread.Sleep(TimeSpan.FromSeconds(5));
        }
        if (CancelToken.Cancelled) throw new DiskImageFatalException(Resources.errorBackupImageStopped);
    }

    /// <summary>
    /// Finds one import image task among all those returned; a missing task is fatal. The task
    /// counts as finished once its status is anything but "active". A finished status other than
    /// "completed" throws with the task's status message. imageId is set on every call, even while
    /// the task is still active.
    /// </summary>
    protected bool CheckImportImageTask(string importTaskId, out string imageId)
    {
        var tasks = ec2.DescribeImportImageTasks(EC2ClientConnection, null, CancelToken);
        var importImageTask = tasks.ToList().FirstOrDefault(t => t.importTaskId == importTaskId);
        if (importImageTask == null) throw new DiskImageFatalException(string.Format("Can't find importTask {0}", importTaskId));

        string message = string.Format("[{0}][\"{1}\"]: {2}", importImageTask.status, importImageTask.statusMessage, importImageTask.progress, importTaskId);
        Logger.Info(message);
        Status().Description = string.Format("Awaiting EC2 image {0}", importImageTask.progress);
        Status().Save(ExecutionStatus.Compressing);

        imageId = importImageTask.imageId;

        bool finished = importImageTask.status != "active";
        if (finished && importImageTask.status != "completed") throw new DiskImageFatalException(importImageTask.statusMessage);

        return finished;
    }

    /// <summary>
    /// Copies the backed-up instance's tags that have non-empty values onto the given resource.
    /// InstanceDetails must already be set by RunBackupWork.
    /// </summary>
    protected void ApplyInstanceTags(string imageId)
    {
        ec2.CreateTags(EC2ClientConnection, new[] { imageId }, cloudVMBackupEC2Data.InstanceDetails.tags.Where(NonEmptyTag).ToArray(), CancelToken);
    }

    /// <summary>
    /// Does anything only when at least one of the four retention limits is set; MaxValue means no
    /// limit. Versions come from the metafile history. AMI retention deregisters images and deletes
    /// their boot snapshots, and snapshot retention deletes every snapshot in a selected version's
    /// record. A failure for one version or one resource is logged, and the loop moves on.
    /// </summary>
    private void Cleanup()
    {
        Logger.Debug("Start cleanup");

        //Check if there is something to purge
        if (VMBackupEC2Plan.AMIRetentionNumberOfVersions != Int32.MaxValue
            || VMBackupEC2Plan.AMIRetentionTime != TimeSpan.MaxValue
            || VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions != Int32.MaxValue
            || VMBackupEC2Plan.SnapshotsRetentionTime != TimeSpan.MaxValue)
        {
            // The restore client must exist before DownloadEntry is used below.
            EnsureRestoreClient();
            Transfer.InitRestoreClient();

            string metafilePath = CloudVMBackupEC2Data.GetMetafilePath;
            BackupFileEntry entry = Transfer.GetEntry(metafilePath);
            if (entry.GetVersions() == null || !entry.GetVersions().Any())
            {
                Logger.Info("No Backuped Files Found");
                return;
            }

            // Sorted ascending by backup date and then reversed, so index 0 is the newest version.
            List<BackupVersion> files = entry.GetVersions().OrderBy(BackupDateUtc).ToList();
            Logger.Debug(string.Format("Files to process {0}", files.Count));
            files.Reverse();

            List<BackupVersion> filesToRemoveAMI = new List<BackupVersion>();
            if (VMBackupEC2Plan.AMIRetentionNumberOfVersions != Int32.MaxValue)
            {
                // Skip keeps the newest N: with 5 versions and N = 3, the two oldest are picked
                // for removal.
                filesToRemoveAMI = files.Skip(VMBackupEC2Plan.AMIRetentionNumberOfVersions).ToList();
            }

            Logger.Debug("amiNumber {0} {1}", filesToRemoveAMI.Count, VMBackupEC2Plan.AMIRetentionNumberOfVersions != Int32.MaxValue ? VMBackupEC2Plan.AMIRetentionNumberOfVersions : 0);

            if (VMBackupEC2Plan.AMIRetentionTime != TimeSpan.MaxValue)
            {
                // IsOldVersionAMI is reached only when the time limit is not TimeSpan.MaxValue,
                // which keeps its date subtraction in range. Age picks are merged into the count
                // picks without duplicates.
                List<BackupVersion> picks = files.Where(IsOldVersionAMI).ToList();
                // When every version is older than the retention time, the first entry of picks
                // (the newest) is dropped from the list, so one version is never removed by age
                // alone.
                if (VMBackupEC2Plan.AMIRetentionDeleteLastVersion
                    && picks.Count > 0
                    && picks.Count == files.Count)
                {
                    picks.RemoveAt(0);
                }

                foreach (BackupVersion item in picks)
                {
                    if (!filesToRemoveAMI.Contains(item))
                    {
                        filesToRemoveAMI.Add(item);
                    }
                }
            }

            Logger.Debug("amiTime {0}", filesToRemoveAMI.Count);

            for (int i = 0; i < filesToRemoveAMI.Count; ++i)
            {
                BackupVersion fileInfo = filesToRemoveAMI[i];
                Status().Description = Resources.strRetentionDeletion;

                try
                {
                    MemoryStream tempMetadatastream = new MemoryStream();
                    // Each picked version's own metadata record is downloaded and parsed to find
                    // the image that version created.
                    DownloadEntry(metafilePath, fileInfo, tempMetadatastream);
                    // ToArray holds only the bytes written, not the unused rest of the buffer.
                    CloudVMBackupEC2Data backupData = SerializeHelper<CloudVMBackupEC2Data>.FromStream(new MemoryStream(tempMetadatastream.ToArray()));
                    if (backupData != null)
                    {
                        if (!string.IsNullOrEmpty(backupData.ImageId))
                        {
                            try
                            {
                                List<ImageEbs> list = new List<ImageEbs>();
                                try
                                {
                                    Image image = ec2.DescribeImages(EC2ClientConnection, new Dictionary<string, string>() { { "image-id", backupData.ImageId } }, null, CancelToken).FirstOrDefault();

                                    // Only mappings on "/dev/sda1" are collected, so only the boot
                                    // volume's snapshot is deleted along with the image. If this
                                    // lookup fails, the image is still deregistered, with no
                                    // snapshots to delete.
                                    if (image != null && image.blockDeviceMappings != null)
                                    {
                                        list = image.blockDeviceMappings.Where(IsBootVolume).Select(SelectEBS).ToList();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Logger.Info("Can't get EbsSnapshot for image", ex.Message);
                                }

                                Logger.Debug("Deregister EC2 image {0} and remove {1} snpshots", backupData.ImageId, list.Count);
                                var resp = ec2.DeregisterImage(EC2ClientConnection, backupData.ImageId, CancelToken);
                                Logger.Info("Image removed", backupData.ImageId, resp.Return, resp.GetRequestId(), fileInfo.BackupDateUTC);

                                // Waits until the image no longer appears in DescribeImages, then
                                // pauses ten more seconds before deleting its snapshots.
                                WaitUntil(() => ec2.DescribeImages(EC2ClientConnection, new Dictionary<string, string>() { { "image-id", backupData.ImageId } }, null, CancelToken)
                                                   .All(image => image.imageId != backupData.ImageId));

                                Thread.Sleep(TimeSpan.FromSeconds(10));

                                foreach (var item in list)
                                {
                                    try
                                    {
                                        Logger.Debug("Delete EC2 snapshot with ElasticSnapeshot", item.snapshotId, backupData.ImageId);
                                        var snapshotResponse = ec2.DeleteSnapshot(EC2ClientConnection, item.snapshotId, CancelToken);
                                        Logger.Debug("Snapshot removed", item.snapshotId, backupData.ImageId, snapshotResponse.GetRequestId());
                                    }
                                    catch (Exception ex)
                                    {
                                        Logger.Info("WARNING: Can't remove snapshot.", item.snapshotId, backupData.ImageId, ex.Message);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Info("RemoveUnsupporeededVersion:", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("RemoveUnsupporeededVersion:", ex.Message);
                }
            }

            List<BackupVersion> filesToRemoveSnapshots = new List<BackupVersion>();
            if (VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions != Int32.MaxValue)
            {
                // Same Skip rule as for AMIs, using the snapshot limit, so the newest N versions
                // keep their snapshots.
                filesToRemoveSnapshots = files.Skip(VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions).ToList();
            }

            Logger.Debug("snapshotsNumber {0} {1}", filesToRemoveSnapshots.Count, VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions != Int32.MaxValue ? VMBackupEC2Plan.SnapshotsRetentionNumberOfVersions : 0);

            if (VMBackupEC2Plan.SnapshotsRetentionTime != TimeSpan.MaxValue)
            {
                // The age rule and the keep-newest exception work as for AMIs, but use the
                // snapshot settings.
                List<BackupVersion> picks = files.Where(IsOldVersionSnapshot).ToList();

                if (VMBackupEC2Plan.SnapshotsRetentionDeleteLastVersion
                    && picks.Count > 0
                    && picks.Count == files.Count)
                {
                    picks.RemoveAt(0);
                }

                foreach (BackupVersion item in picks)
                {
                    if (!filesToRemoveSnapshots.Contains(item))
                    {
                        filesToRemoveSnapshots.Add(item);
                    }
                }
            }

            Logger.Debug("snapshotsTime {0}", filesToRemoveSnapshots.Count);

            foreach (var item in filesToRemoveSnapshots)
            {
                try
                {
                    MemoryStream tempMetadatastream = new MemoryStream();
                    DownloadEntry(metafilePath, item, tempMetadatastream);
                    CloudVMBackupEC2Data backupData = SerializeHelper<CloudVMBackupEC2Data>.FromStream(new MemoryStream(tempMetadatastream.ToArray()));
                    if (backupData != null)
                    {
                        // Every snapshot recorded in that version is deleted one at a time. A
                        // failure on one is logged, and the rest are still attempted.
                        foreach (CloudVMBackupEC2SnapshotData snapshot in backupData.Snapshots)
                        {
                            try
                            {
                                var snapshotResponse = ec2.DeleteSnapshot(EC2ClientConnection, snapshot.SnapshotId, CancelToken);
                                Logger.Debug("Delete EC2 snapshot", snapshot.SnapshotId, snapshotResponse.GetRequestId(), item.BackupDateUTC);
                            }
                            catch (Exception ex)
                            {
                                Logger.Info("Can't provile information about snapshot.", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Info("RemoveUnsupporeededVersion:", ex.Message);
                }
            }
        }

        Logger.Debug("Stop cleanup");
    }

    protected override void PrepareDeletes(ProcessingArgs args)
    {
        Logger.Info("Start filecleanup");
        Transfer.InitRestoreClient();

        // Old backup files are chosen by GetDeleteCommands with the snapshot retention settings.
        // Their count is recorded in the status before the deletions are queued.
        List<BrowseItem> allFiles = GetDeleteCommands(Transfer, VMBackupEC2Plan);
        int count = allFiles.Count;

        Logger.Debug("Count {0}", count);

        Status().FilesToDeleteCount = count;

        EnqueueOperations(args, new List<BackupItem>(allFiles));
    }

    /// <summary>
    /// Builds the event log summary: product, version, plan, destination, duration, notification
    /// contact, snapshot and image results, file counts, bytes uploaded and error status.
    /// </summary>
    protected override string GetEventLogMessage()
    {
        StringBuilder message = new StringBuilder();
        message.Append("Product: ");
        message.Append(EngineSettings.ProductName);
        message.Append(Environment.NewLine);
        message.Append("Version: ");
        message.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString());
        message.Append(Environment.NewLine);
        message.Append("Plan: ");
        message.Append(Plan().Name);
        message.Append(Environment.NewLine);
        message.Append("Backup path: ");
        message.Append(Plan().GetActualConnection().BackupPath);
        message.Append(Environment.NewLine);
        message.Append("Bucket: ");
        message.Append(Plan().GetActualConnection().Bucket);
        message.Append(Environment.NewLine);
        message.Append(Environment.NewLine);

        message.Append("Duration: ");

        message.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        message.Append(Environment.NewLine);
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            message.Append("User: ");
            message.Append(EngineSettings.Instance.NotificationSettings.UserName);
            message.Append(Environment.NewLine);
        }
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            message.Append("Email: ");
            message.Append(EngineSettings.Instance.NotificationSettings.Email);
            message.Append(Environment.NewLine);
        }

        message.Append(Environment.NewLine);

        message.Append(Environment.NewLine);

        message.Append("Snapshots created: ");
        // A run that failed before snapshots were made (or before its data was set) counts none.
        message.Append(cloudVMBackupEC2Data == null || cloudVMBackupEC2Data.Snapshots == null ? 0 : cloudVMBackupEC2Data.Snapshots.Length);
        message.Append(Environment.NewLine);
        if (cloudVMBackupEC2Data != null && !string.IsNullOrEmpty(cloudVMBackupEC2Data.ImageId))
        {
            message.Append("Image created: ");
            message.Append(cloudVMBackupEC2Data.ImageId);
            message.Append(Environment.NewLine);
        }

        message.Append("Files Uploaded: ");
        message.Append(Status().TotalUploadedFileCount);
        message.Append(Environment.NewLine);
        message.Append("Files Deleted: ");
        message.Append(Status().TotalDeletedFileCount);
        message.Append(Environment.NewLine);

        message.Append(Environment.NewLine);



        message.Append("Total bytes uploaded: ");
        message.Append(Status().TotalUploadedFileSize);
        message.Append(Environment.NewLine);
        message.Append("Errors: ");
        message.Append(GetBackupStatusText());
        message.Append(Environment.NewLine);


        message.Append(Environment.NewLine);

        return message.ToString();
    }

    private void ConnectivityChanged(object sender, EventArgs e)
    {
        // A lost connection makes the job wait as if paused, with "No connection" as the reason.
        WaitIfPaused("No connection");
    }

    private static IEnumerable<Instance> InstanceSelector(Reservation inst)
    {
        return inst.instances;
    }

    private static DiskInfoCommunication SelectDisk(DiskImageDisk item)
    {
        return item.ToDiskinfoDto();
    }

    /// <summary>
    /// Drops the null entries that CreateSnapshotInfo returns for skipped volumes.
    /// </summary>
    private static bool IsCreated(CloudVMBackupEC2SnapshotData item)
    {
        return item != null;
    }

    private static bool IsCompleted(Snapshot item)
    {
        // Only the exact status "completed" counts; "pending" and any error status keep
        // WaitForSnapshotCompleted polling.
        return item.status == "completed";
    }

    private bool IsRootVode(BlockDeviceMapping blk)
    {
        // Compares against the root device name of the instance described at the start of
        // RunBackupWork.
        return blk.deviceName == this.cloudVMBackupEC2Data.InstanceDetails.rootDeviceName;
    }

    private static bool IsNTFSVolume(VolumeInfo vol)
    {
        return vol.FileSystemType == FileSystemType.NTFS;
    }

    /// <summary>
    /// True only when the target id holds a value equal to 0; a disk without a target id never
    /// matches.
    /// </summary>
    private static bool IsAtScsiTargetZero(DiskInfoCommunication d)
    {
        ushort? scsiTargetID = d.SCSITargetId;
        return scsiTargetID == 0 && scsiTargetID.HasValue;

    }

    private static bool NonEmptyTag(Tag tag)
    {
        return !string.IsNullOrEmpty(tag.value);
    }

    private static DateTime BackupDateUtc(BackupVersion info)
    {
        return info.BackupDateUTC;
    }

    /// <summary>
    /// Strictly older than now minus the AMI retention time: with 7 days, a version 8 days old
    /// counts as old and one 6 days old does not.
    /// </summary>
    private bool IsOldVersionAMI(BackupVersion info)
    {
        return info.BackupDateUTC < DateTime.UtcNow - VMBackupEC2Plan.AMIRetentionTime;
    }

    private static bool IsBootVolume(ImageBlockDeviceMapping blk)
    {
        // Only the mapping named "/dev/sda1" counts as the boot volume.
        return blk.deviceName == "/dev/sda1";
    }

    private static ImageEbs SelectEBS(ImageBlockDeviceMapping blk)
    {
        return blk.ebs;
    }

    private bool IsOldVersionSnapshot(BackupVersion info)
    {
        // Same strict comparison as for AMIs, using the snapshot retention time.
        return info.BackupDateUTC < DateTime.UtcNow - VMBackupEC2Plan.SnapshotsRetentionTime;
    }

    /// <summary>
    /// Condition polled by WaitUntil; returning true stops the wait.
    /// </summary>
    protected delegate bool WaitCondition();
}
