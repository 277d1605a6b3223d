/*
 * Runs a disk-image backup plan. It picks the physical disks and volumes the plan selects, and
 * turns each disk's boot record, each enabled volume and each disk's sector bitmap into
 * block-level version items. After the upload queue finishes with them, it uploads an XML metadata
 * record describing the backup. InternalExecute sets the order: import handling, settings setup
 * under a named mutex, the disk pass or a history upload, import finish, an optional hybrid copy,
 * then retention deletes. Handlers wired during setup feed each uploaded file version into
 * diskImageBackupData and raise flags that ResolveFinalStatus turns into a failed result. If the
 * disk pass throws PreparingRequiredException, earlier configuration files are downloaded from the
 * cloud and the pass is retried once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Base;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Exceptions;
using Messages = LocalizedStrings.Messages;

/// <summary>
/// Extends the cloud backup engine with disk-image behaviour: disk selection, block-level items per
/// disk, metadata upload and image-specific notifications.
/// </summary>
internal class DiskImageBackupTask : CloudBackupEngine
{
    private const string UnsupportedPrepareSyntheticExceptionMessage = "Synthetic algorythm does not support working with data in Glacier";
    private const string MissingFilesInCloudExceptionMessage = "Some backups were missing in the cloud storage. Missed data was uploaded from the local source";

	/// <summary>
	/// Typed copy of the plan given to the base class, so disk-image options can be read without
	/// casting.
	/// </summary>
	private readonly BackupDiskImagePlan _plan;
    /// <summary>
    /// Built once in InitializeBackupSettings and shared by every item and the connection;
    /// UploadBackupMetadata later switches its compression, encryption and differential flags off,
    /// and the object keeps those values afterwards.
    /// </summary>
    protected BackupFileSettings backupFileSettings;
    /// <summary>
    /// Looks up the last recorded version of a cloud path, so each new item can be handed the
    /// previous version id (or null when the path has none).
    /// </summary>
    private BackupEngine versionLogger;
	/// <summary>
	/// Named mutex taken without waiting in InitializeBackupSettings; if another holder has it, the
	/// run stops before any upload work.
	/// </summary>
	private Mutex singleThreadExecutionMutex;
	/// <summary>
	/// Set by VersionItem_MissingFiles; OnRunCompleted then turns synthetic mode off and flags the
	/// plan for restart, and ResolveFinalStatus reports a failure.
	/// </summary>
	private bool cancelByMissngFilesException;
	/// <summary>
	/// Set when an item reports that synthetic processing is not supported; ResolveFinalStatus
	/// checks it first and fails the run.
	/// </summary>
	private bool cancelByOperationCanceledException;
    /// <summary>
    /// Created lazily by EnsureBlockLevelUploader and used only to download earlier configuration
    /// files when the disk pass must be retried.
    /// </summary>
    protected BlockLevelUploader blockLevelUploader;
    /// <summary>
    /// Holds the first "disk not found" message produced while matching plan disks; empty means no
    /// such problem, and a non-empty value makes ResolveFinalStatus fail the run.
    /// </summary>
    private string errorDiskNotFound = string.Empty;
    /// <summary>
    /// Holds the first volume mismatch message between the plan and the real disks; later
    /// mismatches are not recorded.
    /// </summary>
    private string volumeErrorMessage = string.Empty;
	/// <summary>
	/// Remote sessions downloaded by RestoreConfigFiles; the finally block of
	/// CheckForFilesAndBackupThem cleans each one up.
	/// </summary>
	private List<StoredFile> restoredConfigFiles = new List<StoredFile>();
	/// <summary>
	/// Accumulates the files and sizes of this backup; it becomes the uploaded metadata and the
	/// source of every notification's counts.
	/// </summary>
	DiskImageBackupData diskImageBackupData = new DiskImageBackupData();


	/// <summary>
	/// Saves a Running status as soon as the task exists, before any work starts.
	/// </summary>
	public DiskImageBackupTask(BackupDiskImagePlan plan)
		: base(plan)
	{
		_plan = plan;
		Status().Save(ExecutionStatus.Running);
	}

    protected override void LogConnectionInfo()
    {
        base.LogConnectionInfo();
        // Adds the plan's instance name to the connection details the base class already logs.
        Logger.Verbose(Messages.PlanInstanceName(), _plan.InstanceName);
    }

    protected override void LogRunSummary()
    {
        // A failure while building the statistics line is logged as an error and does not break
        // the end of the run.
        try
        {
            base.LogRunSummary();
            string msg = Messages.UploadStatisticsMessage();
            Logger.Verbose(msg, Status().TotalUploadedFileCount, SizeFormatter.ToGbMbKbString(Status().TotalUploadedFileSize), Status().TotalDeletedFileCount, Status().TotalFailedFileCount);
        }
        catch (Exception ex)
        {
            Logger.Error(Messages.UploadStatisticsErrorMessage(), ex);
        }
    }

    /// <summary>
    /// Receives both the items built for the disk pass and the items FileSearch requests.
    /// Block-level items get their synthetic, missing-files, not-supported and wait events hooked
    /// here before the base size-limit check runs.
    /// </summary>
    protected override void CheckFileSizeLimit(BackupItem item)
    {
        var versionItem = item as BlockLevelVersionItem;
        if (versionItem != null)
        {
            versionItem.AddUsingSyntheticHandler(new EventHandler<SyntheticSizeEventArgs>(VersionItem_UsingSynthetic));
            versionItem.AddMissingFilesHandler(new EventHandler<EventArgs>(VersionItem_MissingFiles));
            versionItem.AddSyntheticNotSupportedHandler(new EventHandler<EventArgs>(VersionItem_SyntheticNotSupported));
            versionItem.WaitRequested += VersionItem_WaitRequested;
        }

        // Only file writers receive the import status, and only when the plan reports a non-empty
        // one.
        string importStatus = GetImportStatus(_plan);
        if (item is BackupFileWriter && !String.IsNullOrEmpty(importStatus))
        {
            ((BackupFileWriter)item).SetImportStatus(importStatus);
        }

        base.CheckFileSizeLimit(item);
        // The limit check subtracts failed bytes from the found ones, so the items count as found.
        Status().DataSize += item.FileSize;
    }

    /// <summary>
    /// Adds each reported synthetic size to the run status; items reporting 100 and 50 leave
    /// SyntheticSize at 150, and SendEmailNotification marks the backup synthetic when this total
    /// is above zero.
    /// </summary>
    void VersionItem_UsingSynthetic(object sender, SyntheticSizeEventArgs e)
    {
        ((CopyStatus)Status()).SyntheticSize += e.Size;
    }

    /// <summary>
    /// Marks the run as cancelled by missing cloud data, saves the final status and raises a fatal
    /// error so the engine stops the run.
    /// </summary>
    void VersionItem_MissingFiles(object sender, EventArgs e)
    {
        cancelByMissngFilesException = true;
        SaveFinalStatus();
        SetFatalError(new Exception(Messages.ErrorMissingFilesInCloudStorage()));
    }

    /// <summary>
    /// Only sets the flag; the run's result is decided later by ResolveFinalStatus.
    /// </summary>
    void VersionItem_SyntheticNotSupported(object sender, EventArgs e)
    {
        cancelByOperationCanceledException = true;
    }

    protected override void OnRunCompleted()
    {
        base.OnRunCompleted();

        // After missing cloud files, the plan is switched to non-synthetic full backups, flagged
        // to be restarted and recorded as having had its options changed while running.
        if (cancelByMissngFilesException)
        {
            BandwidthMonitor.AddPlanFlagChangedHandler(new EventHandler<PlanFlagEventArgs>(OnPlanFlagChanged));

            this._plan.SyntheticFull = false;
            _plan.ToBeRestarted = true;
            LicenseValidator.MarkAsOptionsHasBeenChangedOnExecuting(_plan, true);
        }
    }


	/// <summary>
	/// A cancellation is logged at verbose level and ends the work quietly; any other exception
	/// propagates to the base engine.
	/// </summary>
	protected override void RunBackupWork()
	{
		try
		{
			InternalExecute();
		}
		catch (OperationCanceledException operationCanceledException)
		{
			Logger.Verbose(operationCanceledException);
		}
	}

    private void InternalExecute()
	{
		// Both flags are filled by ProcessSnowballImport: hasRestart selects the history upload
		// instead of a fresh disk pass, and the second asks for the tracker plan to be updated.
		bool hasRestart = false;
        bool shouldBeRestartedForSwitchOffSynthetic = false;
        if (!ProcessSnowballImport(ref hasRestart, ref shouldBeRestartedForSwitchOffSynthetic))
        {
            // The import step declined to continue, so nothing else runs, retention deletes
            // included.
            return;
        }

        // Must precede both branches, since it creates the upload queue, FileSearch and
        // versionLogger that they use.
        InitializeBackupSettings();

        if (shouldBeRestartedForSwitchOffSynthetic)
        {
            base.UpdateTrackerPlan();
        }

        if (hasRestart)
        {
            UploadHistoryVersions();
        }
        else
        {
            CheckForFilesAndBackupThem();
        }

        FinishImport();

        // The hybrid copy gets a fresh data object, so the files it records are kept apart from
        // the main pass. The main pass's encryption, compression and creation date are then copied
        // onto the new object, which is what the notifications report afterwards.
        if (Plan().IsHybrid())
        {
            var oldData = diskImageBackupData;
            diskImageBackupData = new DiskImageBackupData();

            RunHybridCopy();

			diskImageBackupData.Encrypted = oldData.Encrypted;
			diskImageBackupData.Compressed = oldData.Compressed;
			diskImageBackupData.CreateDateUTC = oldData.CreateDateUTC;
        }

		// Retention deletes run only after an uninterrupted run that was not a history re-upload.
		if (InterruptedReason == EngineInterruptedReason.None && !hasRestart)
		{
			DeleteOldVersions();
		}
	}

    /// <summary>
    /// Performs the disk pass: prepares each selected disk, builds one block-level item per boot
    /// record, enabled volume and sector bitmap, uploads them, then uploads the metadata. A failed
    /// run skips the metadata, and the last step is an optional verification pass.
    /// </summary>
    protected void CheckForFilesAndBackupThem()
    {
        InitializeBackupData();

		// When the stream factory reports a disk space error, VSS is turned off on the plan, so
		// every Prepare call below receives false for snapshot use.
		if (BlockUploadStreamFactory.IsDiskSpaceError())
		{
			Logger.Warning(Messages.ErrorVssIssue());

			_plan.DisableVSS = true;
		}
 
		// These disk objects are disposed in the finally block whatever happens in the pass.
		var diskImageBackupTasksList = GetAllDiskImageBackupTasks();

		// Captured once so every item of this run sees the same synthetic setting.
		var syntheticWasEnabled = _plan.SyntheticFull;

        try
        {
			bool metadataWereRecovered = false;

			// Runs at most twice: a PreparingRequiredException on the first pass triggers a config
			// download and a second pass, and the same exception on the second pass is rethrown.
			while (true) {
				// Only on the retry: the uploader is created if needed and earlier configuration
				// files are downloaded before the disks are prepared again.
				if (metadataWereRecovered) {
					EnsureBlockLevelUploader();

					RestoreConfigsFromCloud(diskImageBackupTasksList);
				}

				try {
					foreach (var diskImageBackupTask in diskImageBackupTasksList) {
						Logger.Verbose (Messages.BackupTaskPreparationStarted(), diskImageBackupTask.GetDiskId ());
                        // The status shows PreparingBackup only while the disk is being prepared,
                        // and goes back to Running afterwards.
                        Status().Save(ExecutionStatus.PreparingBackup);
                        diskImageBackupTask.Prepare(!_plan.DisableVSS, _plan.DisableDASDIO, _plan.VSSProviderID, _plan.UsePersistentVss);
                        Status().Save(ExecutionStatus.Running);

                        // One UTC timestamp per disk, shared by its boot record, volume and bitmap
                        // items.
                        DateTime backupCreationDateUtc = DateTime.Now.ToUniversalTime();

						var mbrImageReader = diskImageBackupTask.GetMbrStreamReader(_plan.StreamReadOption);
						// A disk without a boot-record reader gets no boot-record item; its
						// volumes and bitmaps are still processed.
						if (mbrImageReader != null) {
							Logger.Verbose (Messages.BackupTaskMbrReaderCreated(), diskImageBackupTask.GetDiskId (), diskImageBackupTask.GetDiskGuid ());

							var path = diskImageBackupTask.GetCloudMbrFileName(HistoryPathHelper.DiskImageFolderName);
							// The previous version's id, or null on the first backup of this path,
							// is passed to the new item together with the plan's block size and
							// synthetic settings.
							var previousFileVersion = versionLogger.GetFileVersionByPath(path);
							CheckFileSizeLimit(new BlockLevelVersionItem(History, path, mbrImageReader, backupCreationDateUtc, PlanConnection, backupFileSettings, previousFileVersion != null ? previousFileVersion.GetID() : null, IsGfsJobSelected || !_plan.UseDifferentialUpload
                                , syntheticWasEnabled, PlanConnection.IsSyntheticSupported, _plan.BlockSize, null));
						}


						var volumes = diskImageBackupTask.GetVolumes ();
						// Only enabled volumes are read, and each uses the exclude rules chosen
						// for it in GetAllDiskImageBackupTasks or SetDiskInfo (empty when the plan
						// has exclusion off).
						foreach (VolumeInfo volume in volumes.Where(v => v.Enabled)) {
							Logger.Verbose (Messages.BackupTaskVolumeBackuping(), diskImageBackupTask.GetDiskId (), diskImageBackupTask.GetVolumeCloudFolder (volume, HistoryPathHelper.DiskImageFolderName));

							var cloudPath = diskImageBackupTask.GetVolumeCloudFolder (volume, HistoryPathHelper.DiskImageFolderName);

							var fileChecker = versionLogger.GetFileVersionByPath(cloudPath);

							CheckFileSizeLimit(new BlockLevelVersionItem(History, cloudPath, diskImageBackupTask.GetVolumeFileStream(volume, volume.BackupOptions.ExcludeRules.ToList(), _plan.StreamReadOption),
								backupCreationDateUtc, PlanConnection, backupFileSettings, fileChecker != null ? fileChecker.GetID () : null, IsGfsJobSelected || !_plan.UseDifferentialUpload
                                , syntheticWasEnabled, PlanConnection.IsSyntheticSupported, _plan.BlockSize, null));
						}


						// Each physical disc info of the disk yields one sector bitmap item under
						// its own cloud name.
						foreach (PhysycalDiscInfo physycalDiscInfo in diskImageBackupTask.GetPhysycalDiscInfos()) {
							var cloudPath = diskImageBackupTask.GetCloudSectorsBitmapName (physycalDiscInfo, HistoryPathHelper.DiskImageFolderName);

							Logger.Verbose (Messages.BackupTaskPhysycalDiscBackuping(), physycalDiscInfo.DiskGuid, physycalDiscInfo.DiskId, cloudPath);

							var fileChecker = versionLogger.GetFileVersionByPath(cloudPath);
						
							CheckFileSizeLimit(new BlockLevelVersionItem(History, cloudPath, diskImageBackupTask
								.GetSectorsBitmapStreamReader (physycalDiscInfo, _plan.StreamReadOption), backupCreationDateUtc, PlanConnection, backupFileSettings, fileChecker != null ? fileChecker.GetID () : null, IsGfsJobSelected || !_plan.UseDifferentialUpload
                                , syntheticWasEnabled, PlanConnection.IsSyntheticSupported, _plan.BlockSize, null));
						}
							
						Logger.Verbose (Messages.BackupTaskBackupIsEnded(), diskImageBackupTask.GetDiskId ());
					}

					// Every disk was handled without a preparation request, so the retry loop
					// ends.
					break;
				} catch (PreparingRequiredException) {
                    // Logged only on the first occurrence; the flag makes the next loop pass
                    // download configs first.
                    if (!metadataWereRecovered)
                    {
                        Logger.Verbose(Messages.PreparingRequiredFromBackup());

                        metadataWereRecovered = true;

                        continue;
                    }

                    throw;
				}
			}



			// Items are uploaded only now, after every disk has been walked; a queue-level error
			// is rethrown once the queue finishes.
			UploadManager.Start();
			UploadManager.WaitForCompletion();

			if (UploadManager.GetError() != null)
				throw UploadManager.GetError();

			// Metadata describing every disk is uploaded only when all files made it. For example,
			// two disks produce a DiskInfo array of two entries.
			if (AllFilesUploaded()) {
				diskImageBackupData.DiskInfo = diskImageBackupTasksList.Select(t => t.GetDiskInfo()).ToArray();
				diskImageBackupData.BlockLevelBackup = true;
				diskImageBackupData.PlanId = _plan.ID.ToString ();

				UploadBackupMetadata ();
			}
			else
			{
				// Otherwise the first item-level error is rethrown. Without one, the method
				// returns early unless the size limit was exceeded, in which case it goes on to
				// the cloud plan step.
				var execErr = UploadManager.GetItems().FirstOrDefault(err => err.GetError() != null);
				if (execErr != null)
				{
					throw execErr.GetError();
				}

                if (!SizeLimitExceeded)
                {
                    return;
                }
			}

			// Verification pass: the queue is stopped, FileSearch is throttled, an interruption
			// aborts here, and the queue is restarted and waited on.
			if (ShouldSavePlanInCloud())
			{
				Logger.Verbose(Messages.BackupTaskBackupVerificationStarting());
				UploadManager.Stop();
				ThrottleUploader(FileSearch);
				ThrowIfInterrupted();
				UploadManager.Start();
				UploadManager.WaitForCompletion();
				Logger.Verbose(Messages.BackupTaskBackupVerificationComplete());
			}
        }
        finally
        {
            // Runs even when the pass throws, so downloaded sessions are cleaned up and disk
            // handles released.
            this.ReleaseRestoredConfigFiles(CancelToken);
            foreach (var t in diskImageBackupTasksList)
            {
                t.Dispose();
            }
        }
	}

    /// <summary>
    /// Chooses the disks for the run by plan mode: all physical disks, only the disk holding the
    /// system volume, or the plan's own enabled disk entries matched by DiskId.
    /// </summary>
    List<DiskImageDisk> GetAllDiskImageBackupTasks()
	{
        Logger.Verbose(Messages.BackupTaskCreation(), _plan.BackupVolumes);
        Logger.Info(Messages.BackupTaskPhysycalDiscUpdate());
		var allPhysicalDisc = BlockUploadStreamFactory.GetPhysicalDisks();

        Logger.Verbose(Messages.BackupTaskPhysycalDiscCount(), allPhysicalDisc.Count());

		if (_plan.BackupVolumes == BackupDiskImagePlan.BackupVolumeMode.AllDisks)
		{
			Logger.Info(Messages.BackupTaskPrepareAllHasBeenChosen());
			// All disks are used as found; SetDiskInfo only attaches each enabled volume's backup
			// options, falling back to mount-point matching.
			this.SetDiskInfo(_plan.DiskInfo, allPhysicalDisc, true);

			return allPhysicalDisc;
		}

		if (_plan.BackupVolumes == BackupDiskImagePlan.BackupVolumeMode.SystemDisk)
		{
			// The first disk that has a system volume is used; if none has one, the run fails with
			// DiskImageFatalException.
			var diskImageBackupTask = allPhysicalDisc.FirstOrDefault(disk => disk.GetSystemVolume() != null);
			if (diskImageBackupTask == null)
			{
				throw new DiskImageFatalException(Messages.ErrorCouldNotFindSystemDisk());
			}

            Logger.Verbose(Messages.BackupTaskPrepareSystemHasBeenChosen(), diskImageBackupTask.GetDiskInfo().ToString());

			// On the system disk only volumes required by the system stay enabled.
			foreach (var volume in diskImageBackupTask.GetVolumes().Where(volume => !volume.RequiredBySystem))
			{
				volume.Enabled = false;
			}

			var result = new List<DiskImageDisk> { diskImageBackupTask };

            Logger.Info(Messages.BackupTaskLoadUserSettings());
			this.SetDiskInfo(_plan.DiskInfo, result, true);

			return result;
		}
        
        // Custom mode: each enabled plan disk is mapped to the physical disk with the same DiskId,
        // and plan entries that match no disk are dropped by the final Where.
        return _plan.DiskInfo.Where(di => di.Enabled)
            .Select(di =>
            {
                Logger.Verbose(Messages.BackupTaskMatchingDisk(), di.DiskNumber);

                var dt = allPhysicalDisc.FirstOrDefault(phy => phy.GetDiskId() == di.DiskId);

                // A missing disk does not stop the other disks, but the recorded message makes
                // ResolveFinalStatus fail the run; only the first missing disk is named.
                if (dt == null)
                {
                    if (String.IsNullOrEmpty(errorDiskNotFound))
                    {
                        errorDiskNotFound = String.Format(Messages.BackupTaskDiskOptionsNotFoundError(), di.DiskId);
                    }
                    return null;
                }

                foreach (var backupVolumeInfo in dt.GetVolumes())
                {
                    var v = di.Volumes.FirstOrDefault(v0 => v0.Identity == backupVolumeInfo.Identity);

                    // A physical volume that is enabled but absent from the plan entry is
                    // reported, unless an earlier message already exists.
                    if (v == null && backupVolumeInfo.Enabled && String.IsNullOrEmpty(volumeErrorMessage))
                    {
                        volumeErrorMessage = String.Format(Messages.BackupTaskVolumeNotFoundForDisk(), backupVolumeInfo.Identity);
                    }

                    
                    // A volume is backed up only when the plan lists it, the plan enables it and
                    // the volume is supported; for example, a plan-enabled but unsupported volume
                    // ends up disabled.
                    backupVolumeInfo.Enabled = v != null && backupVolumeInfo.Supported && v.Enabled;
                    // Volumes without plan options get a fresh options object, so ExcludeRules
                    // below always has a target.
                    backupVolumeInfo.BackupOptions = v != null && v.BackupOptions != null ? v.BackupOptions : new VolumeInfoBackupOptions();

                    // With exclusion off in the plan, the exclude rules become an empty array and
                    // the whole volume is read.
                    if (!_plan.ExcludeEnabled)
                    {
                        backupVolumeInfo.BackupOptions.ExcludeRules = new FileExcludeRule[]{};
                    }
                }

                // Reverse check, run only while no volume message exists: an enabled plan volume
                // that is not on the physical disk is reported.
                if (String.IsNullOrEmpty(volumeErrorMessage))
                {
                    foreach (var volume in di.Volumes.Where(vc => vc.Enabled))
                    {
                        var v = dt.GetVolumes().FirstOrDefault(v0 => v0.Identity == volume.Identity);
                        if (v == null && String.IsNullOrEmpty(volumeErrorMessage))
                        {
                            volumeErrorMessage = String.Format(Messages.BackupTaskVolumeNotFoundForDisk(), volume.Identity);
                        }
                        
                    }
                }
                
                return dt;
            }).Where(dt => dt != null).ToList();
	}

    /// <summary>
    /// Copies backup options from the plan's enabled volumes onto the disks' enabled volumes,
    /// matching by DiskId and Identity. Both callers pass true, allowing a fallback match by mount
    /// points.
    /// </summary>
    private void SetDiskInfo(DiskInfoCommunication[] diskInfo, List<DiskImageDisk> diskImageBackupTasks, bool useDefaultIfNotFound = false)
    {
        var volumeInfoCommunications = diskInfo.SelectMany(di => di.Volumes).Where(v => v.Enabled).ToList();

        var volumeInfos = diskImageBackupTasks.SelectMany(dit => dit.GetVolumes()).Where(v => v.Enabled).ToList();

        foreach (var volumeInfo in volumeInfos)
        {
            var volumeInfoCommunication = volumeInfoCommunications.FirstOrDefault(v => v.DiskId == volumeInfo.DiskId && v.Identity == volumeInfo.Identity);

            if (volumeInfoCommunication == null)
            {
                if (useDefaultIfNotFound)
                {
                    // Fallback picks the first enabled plan volume all of whose mount points pass
                    // volumeInfo.MoutedTo; a plan volume with no mount points passes All for any
                    // volume.
                    volumeInfoCommunication = volumeInfoCommunications.FirstOrDefault(v => v.MountPoints.All(volumeInfo.MoutedTo));
                }
               
            }

            // Volumes with no match, or a match without options, get a fresh options object.
            volumeInfo.BackupOptions = volumeInfoCommunication != null && volumeInfoCommunication.BackupOptions != null
                ? volumeInfoCommunication.BackupOptions
                : new VolumeInfoBackupOptions();
            if (!_plan.ExcludeEnabled)
            {
                volumeInfo.BackupOptions.ExcludeRules = new FileExcludeRule[]{};
            }
        }
    }

    /// <summary>
    /// Looks up the current cloud version of each disk's boot record, enabled volumes and sector
    /// bitmaps, and queues their block-level files for download. Paths with no stored version are
    /// skipped.
    /// </summary>
    private void RestoreConfigsFromCloud(List<DiskImageDisk> diskImageBackupTasks)
    {
        Logger.Verbose(Messages.BackupTaskConfigBackuping());

        var configFiles = new List<BlockBackupPair>();
        foreach (var diskImageBackupTask in diskImageBackupTasks)
        {
			var cloudPath = diskImageBackupTask.GetCloudMbrFileName(HistoryPathHelper.DiskImageFolderName);
			var file = Transfer.GetFileEntry(cloudPath);
            // Without a stored boot record the whole disk is skipped, including its volumes and
            // bitmaps.
            if (file == null || file.GetVersion() == null)
            {
                Logger.Verbose(Messages.BackupTaskNoBackupForDisk(), cloudPath);
                continue;
            }

            var versionInfo = file.GetVersion();
			// Each found version is resolved to its block-level file with the weak compare mode
			// and paired with that version.
			var metadataTask = Connection().GetBlockLevel2File(versionInfo, BaseConnection.CompareMode.Weak);
            configFiles.Add(NewBlockBackupPair(metadataTask, versionInfo));

            foreach (var volume in diskImageBackupTask.GetVolumes().Where(v => v.Enabled))
            {
				cloudPath = diskImageBackupTask.GetVolumeCloudFolder(volume, HistoryPathHelper.DiskImageFolderName);
				file = Transfer.GetFileEntry(cloudPath);
                if (file == null || file.GetVersion() == null)
                {
                    Logger.Verbose(Messages.BackupTaskNoBackupForVolume(), cloudPath);
                    continue;
                }

                versionInfo = file.GetVersion();
                metadataTask = Connection().GetBlockLevel2File(versionInfo, BaseConnection.CompareMode.Weak);

                configFiles.Add(NewBlockBackupPair(metadataTask, versionInfo));
            }


            foreach (var phy in diskImageBackupTask.GetPhysycalDiscInfos())
            {
				cloudPath = diskImageBackupTask.GetCloudSectorsBitmapName(phy, HistoryPathHelper.DiskImageFolderName);
				file = Transfer.GetFileEntry(cloudPath);
                if (file == null || file.GetVersion() == null)
                {
                    Logger.Verbose(Messages.BackupTaskNoBackupForSectorsBitmap(), cloudPath);
                    continue;
                }

                versionInfo = file.GetVersion();
                metadataTask = Connection().GetBlockLevel2File(versionInfo, BaseConnection.CompareMode.Weak);

                configFiles.Add(NewBlockBackupPair(metadataTask, versionInfo));
            }
        }

        RestoreConfigFiles(configFiles);

        Logger.Verbose(Messages.BackupTaskConfigReadyToCopy());
	}

    /// <summary>
    /// Pairs a block-level file with the version it was resolved from, for RestoreConfigFiles.
    /// </summary>
    private static BlockBackupPair NewBlockBackupPair(StoredFile blockFile, BackupVersion version)
    {
        var pair = new BlockBackupPair();
        pair.SetBlockFile(blockFile);
        pair.SetVersion(version);
        return pair;
    }

    /// <summary>
    /// Only remote sessions are queued for download; each is remembered so ReleaseRestoredConfigFiles can
    /// clean it up later.
    /// </summary>
    private void RestoreConfigFiles(List<BlockBackupPair> configFiles)
    {
        // Execute is called only when at least one download was queued, so an empty or all-local
        // list does no uploader work.
        var needToExec = false;

        foreach (var configFile in configFiles)
        {
            if (configFile.GetBlockFile() is IRemoteSession)
            {
                Logger.Verbose(Messages.BackupTaskConfigFileBackup(), ((FileRestoreTask)configFile.GetBlockFile()).CloudPath());

                var version = configFile.GetVersion();

                // Each download uses the connection provider of the storage holding that version.
                var newTask = new FileRestoreMessage(configFile.GetBlockFile(), version, ((BackupVersionBase)version).GetStorage().GetConnectionProvider());
                blockLevelUploader.Add(newTask);
                needToExec = true;
                restoredConfigFiles.Add(configFile.GetBlockFile());
            }
        }

        if (needToExec)
        {
            blockLevelUploader.Execute();
        }
    }

    /// <summary>
    /// Each session is cleaned up in its own try, so one failure is logged at verbose level and the
    /// rest are still released.
    /// </summary>
    private void ReleaseRestoredConfigFiles(ICancelable cancelable)
    {
        if (restoredConfigFiles.Count > 0)
        {
            for (int i = 0; i < restoredConfigFiles.Count; i++)
            {
                try
                {
                    ((IRemoteSession)restoredConfigFiles[i]).Cleanup(cancelable, null);
                }
                catch (Exception ex)
                {
                    Logger.Verbose(Messages.ErrorReleasingConfigFile(), ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Creates the uploader on first use with the plan's id, connection, status and encryption
    /// password. Restore plans also pass their NTFS permission setting, and the same password is
    /// written into the process-wide decryption setting.
    /// </summary>
    protected BlockLevelUploader EnsureBlockLevelUploader()
    {
        if (blockLevelUploader == null)
        {
            blockLevelUploader = new BlockLevelUploader(Plan().ID, Plan().GetActualConnection());
            if (Plan() is RestorePlan)
            {
                blockLevelUploader.SetRestoreNtfsPermissions(((RestorePlan)Plan()).RestoreNTFSPermissions);
            }
            blockLevelUploader.SetStatus(Status());
            blockLevelUploader.SetEncryptionPassword(Plan().EncryptionPassword);
            AppHost.Instance.GetSettings().AdvancedOptions.DecryptionPassword = Plan().EncryptionPassword;
        }
        return blockLevelUploader;
    }

    /// <summary>
    /// Collects retention deletes and, for hybrid plans, the hybrid deletes. Their total count goes
    /// to the status before both lists are enqueued.
    /// </summary>
    protected override void PrepareDeletes(ProcessingArgs args)
    {
        Transfer.Refresh();
        List<BrowseItem> retentionItems = this.GetDeleteCommands(Transfer, _plan.GetRetentionPolicy());
        int count = retentionItems.Count;
        List<BrowseItem> hybridItems = null;
        if (Plan().IsHybrid())
        {
            // A null hybrid list adds nothing to the count and is not enqueued.
            hybridItems = this.GetDeleteCommands();
            if (hybridItems != null)
            {
                count += hybridItems.Count;
            }
        }
        Logger.Verbose(Messages.FilesToDeleteCount(), count);
        Status().FilesToDeleteCount = count;
        base.EnqueueOperations(args, new List<BackupItem>(retentionItems));
        if (hybridItems != null)
        {
            base.EnqueueOperations(args, new List<BackupItem>(hybridItems));
        }
    }

    /// <summary>
    /// Builds a retention task from the policy, history, plan mutex, plan id and the disk names
    /// resolved from the plan, so deletes follow the same cancellation token as the run.
    /// </summary>
    protected override List<BrowseItem> GetDeleteCommands(HistoryComparer comparer, RetentionPolicy retentionPolicy)
    {
        String erroredDisk = VolumePathResolver.GetDiskNames(_plan.DiskInfo);
        var retentionTask = new RetentionUploadTask(retentionPolicy, History, (AccountContext)comparer, GetPlanMutex(), erroredDisk, _plan.ID.ToString());
        retentionTask.SetCancellation(CancelToken);
        return base.CollectDeleteItems(retentionTask);
    }

    private void InitializeBackupSettings()
    {
        singleThreadExecutionMutex = MutexHelper.Create(Messages.SystemImageMutexName());
        // A zero timeout means no waiting: if the mutex is held, a StoreException ends the run at
        // once.
        if (!MutexHelper.TryAcquire(singleThreadExecutionMutex, 0))
        {
            throw new StoreException(TorbeRo.Backup.Engine.Properties.Resources.errorAnotherSystemImageBackupPlanIsRunning);
        }

        PrepareBackup();

        // These are process-wide settings: asynchronous file transfer, large buffers, the plan's
        // copy buffer size and prefetch count.
        AppHost.Instance.GetSettings().AdvancedOptions.UseSynchronousTransferForFiles = false;
        ByteEncoder.SetUseLargeBuffers(true);
        ByteEncoder.SetCopyBufferSize(_plan.CopyBufferSize);
        LocalPayload.PrefetchBlockCount = _plan.PrefetchBlockCount;

        // File-level differential upload and VSS for it are turned off, while compression, storage
        // class and server-side encryption come from the plan; the connection receives these
        // settings next.
        backupFileSettings = base.CreateBackupOptions();
        backupFileSettings.IsSimple = false;
        backupFileSettings.UseVSSForDifferentialUpload = false;
        backupFileSettings.UseDifferentialUpload = false;
        backupFileSettings.UseCompression = _plan.UseCompression;
        backupFileSettings.StorageClass = _plan.StorageClass;
        backupFileSettings.UseServerSideEncryption = _plan.UseServerSideEncryption;
        backupFileSettings.SSEKMSKeyID = _plan.SSEKMSKeyID;
        backupFileSettings.UseAzureArchive = _plan.UseAzureArchive;
        backupFileSettings.UseAzureCool = _plan.UseAzureCool;
        
        PlanConnection.SetBackupOptions(true, backupFileSettings);

        // The queue reports finished tasks and completed items back here, and pause and resume
        // events are hooked to it.
        UploadManager = new UploadQueue(Plan().ID, History, Status());
		UploadManager.SaveAsLog(false);
        UploadManager.AddTaskFinishedHandler(new EventHandler(UploadManager_TaskFinished));
        AddPausedHandler(new EventHandler(OnPaused));
        AddResumedHandler(new EventHandler(OnResumed));

        Status().Save(ExecutionStatus.CopyingToCloud);

        // Created before FileSearch because FileSearch takes it as its file index.
        versionLogger = new BackupEngine(backupFileSettings, Transfer, Plan().ID, CancelToken);

        FileSearch = new BackupSession(backupFileSettings, Transfer, (FileIndex)versionLogger, Plan().ID, IsGfsJobSelected || !_plan.UseDifferentialUpload, CancelToken, Status(), null);
        // Requested items are routed through CheckFileSizeLimit, and completed items and recorded
        // versions through OnFileUploaded, which fills diskImageBackupData.
        FileSearch.AddItemRequestedHandler(new EventHandler<EventArgs<BackupItem>>(FileSearch_ItemRequested));
        UploadManager.AddItemCompletedHandler(new EventHandler<ItemEventArgs>(UploadManager_ItemCompleted));
        FileSearch.AddVersionRecordedHandler(new EventHandler<EventArgs<FileVersionRecord>>(FileSearch_VersionRecorded));
    }

    private void OnPaused(object sender, EventArgs e)
    {
        // Pausing asks the queue to finish its current job request.
        UploadManager.FinishJobRequest();
    }

    private void OnResumed(object sender, EventArgs e)
    {
        // Resuming restores the copying status and cancels the pending job request in the queue.
        Status().Save(ExecutionStatus.CopyingToCloud);
        UploadManager.CancelJobRequestByException();
    }

    /// <summary>
    /// Records one uploaded version in diskImageBackupData, skipping configuration and report
    /// paths. For versions with compressed sizes 40 and 60 and original sizes 100 and null,
    /// CompressedSize grows by 100 and OriginalSize by 100.
    /// </summary>
    public void OnFileUploaded(FileVersion fileVersion, BackupItem item)
    {
        // A null version is only logged; nothing is recorded.
        if (fileVersion == null)
        {
            Logger.Info(Messages.BackupTaskNoVersionsFound());
            return;
        }

        if (fileVersion.HistoryPath.StartsWith(HistoryPathHelper.ConfigurationFolderName))
        {
            return;
        }

        if (fileVersion.HistoryPath.StartsWith(HistoryPathHelper.ReportFolderName))
        {
            return;
        }

        var dif = new DiskImageFile();
        dif.DatabaseID = fileVersion.DBId;
        dif.DateModifiedUTC = fileVersion.ModifyDateUTC;
        dif.HistoryPath = fileVersion.HistoryPath;
        diskImageBackupData.Files.Add(dif);

        diskImageBackupData.CompressedSize += fileVersion.CompressedSize;
        if (fileVersion.OriginalSize != null)
        {
            diskImageBackupData.OriginalSize += (long)fileVersion.OriginalSize;
        }
    }

    /// <summary>
    /// Takes compression and encryption from the plan and stamps the backup's UTC creation time at
    /// the start of the disk pass.
    /// </summary>
    private void InitializeBackupData()
    {
        diskImageBackupData.Compressed = _plan.UseCompression;
        diskImageBackupData.Encrypted = _plan.UseEncryption;
        diskImageBackupData.CreateDateUTC = DateTime.UtcNow;
    }

    /// <summary>
    /// Serializes diskImageBackupData to a temporary XML file dated with the backup's creation time
    /// and uploads it raw to the metadata path. The file is then deleted and the data saved to
    /// history; an interrupted run skips all of this.
    /// </summary>
    private void UploadBackupMetadata()
    {
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            var file = BackupPathHelper.GetTempFileName();
            SerializeHelper<DiskImageBackupData>.ToXml(file, diskImageBackupData, null, false);

            new BackupMetadataFile(file).SetCreationTimeUtc(diskImageBackupData.CreateDateUTC);

            // The metadata goes up uncompressed, unencrypted and without differential upload; the
            // connection is given the changed settings before the file is queued.
            backupFileSettings.UseCompression = false;
            backupFileSettings.UseEncryption = false;
            backupFileSettings.UseDifferentialUpload = false;

            PlanConnection.SetBackupOptions(true, backupFileSettings);

            FileSearch.Enqueue(new FileRequest(file, DiskImageBackupData.GetDiskImageMetadataPath(), CancelToken), false);

            UploadManager.WaitForCompletion();

            try
            {
                // A failed delete of the temporary file is logged and does not stop the history
                // save.
                DiskFileManager.SafeDeleteFile(file);
            }
            catch (Exception ex)
            {
                Logger.Error(Messages.ErrorCannotCopyDimMetadata(), ex);
            }

            History.SaveBackupData(diskImageBackupData);
        }
    }

    /// <summary>
    /// Every finished disk-image run is allowed to notify.
    /// </summary>
    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// Sends the image summary to the web service as a full backup, with the creation date in the
    /// current culture. A failed send is logged only when the notification was meant for the end
    /// user.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {
        var notifyData = new TorbeRo.Client.SG.MBS.BackupNotificationSystemImage();
		FillClientNotification(notifyData);
        notifyData.BackupType = TorbeRo.Client.SG.MBS.SystemImageBackupType.FullBackup;
        notifyData.Compressed = diskImageBackupData.Compressed;
        notifyData.Encrypted = diskImageBackupData.Encrypted;
        notifyData.CompressedSize = diskImageBackupData.CompressedSize;
        notifyData.CreateDateUTC = diskImageBackupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
        notifyData.FilesCount = diskImageBackupData.Files.Count;
        notifyData.OriginalSize = diskImageBackupData.OriginalSize;

        if (!TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy.BackupSystemImageNotification(notifyData, CancelToken) && notifyData.SendNotificationToEndUser)
        {
            Logger.Error(Messages.ErrorNotificationNotSent());
        }
    }

	protected override TorbeRo.Client.SG.MBS.BackupObjectTypes GetBackupObjectType() {
		return TorbeRo.Client.SG.MBS.BackupObjectTypes.DiskImageBackup;
	}

    /// <summary>
    /// Same summary as the web-service notification, plus the synthetic size and a flag that is set
    /// when that size is above zero.
    /// </summary>
    protected override void SendEmailNotification()
    {
        var notifyData = new TorbeRo.Backup.Engine.WebService.BackupNotificationSystemImage();
		FillWebNotification(notifyData);
        notifyData.BackupType = TorbeRo.Backup.Engine.WebService.SystemImageBackupType.FullBackup;
        notifyData.Compressed = diskImageBackupData.Compressed;
        notifyData.Encrypted = diskImageBackupData.Encrypted;
        notifyData.CompressedSize = diskImageBackupData.CompressedSize;
        notifyData.CreateDateUTC = diskImageBackupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
        notifyData.FilesCount = diskImageBackupData.Files.Count;
        notifyData.OriginalSize = diskImageBackupData.OriginalSize;
        notifyData.SyntheticSize = ((CopyStatus)Status()).SyntheticSize;
        notifyData.Synthetic = notifyData.SyntheticSize > 0;
        Notification.BackupSystemImageNotification(notifyData);
    }

    protected override void SendSmtpNotification()
    {
		// Fills the report with the image's date, type, sizes, flags and file count.
		BackupReportClient backupConfig = BuildReport();
        backupConfig.SetBackupSystemImage(diskImageBackupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture), TorbeRo.Backup.Engine.WebService.SystemImageBackupType.FullBackup, diskImageBackupData.OriginalSize, diskImageBackupData.CompressedSize, diskImageBackupData.Compressed, diskImageBackupData.Encrypted, diskImageBackupData.Files.Count);
    }

    /// <summary>
    /// Builds the event log text: product, version, plan, storage path and account, duration,
    /// optional user and email, counts and sizes. Pre and post actions appear only when enabled and
    /// executed, followed by a blank line if either was written.
    /// </summary>
    protected override string GetEventLogMessage()
    {
        var sb = new StringBuilder();
        sb.Append(Messages.MailReportProductName()); sb.Append(EngineSettings.ProductName); sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportTaskVersion()); sb.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString()); sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportTaskPlanName()); sb.Append(this.Plan().Name); sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportPlanPath()); sb.Append(this.Plan().GetActualConnection().BackupPath); sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportPlanStorageAccount()); sb.Append(this.Plan().GetActualConnection().Bucket); sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportPlanRunDuration()); sb.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime)); sb.Append(Environment.NewLine);
        if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            sb.Append(Messages.MailReportUserName()); sb.Append(EngineSettings.Instance.NotificationSettings.UserName); sb.Append(Environment.NewLine);
        }
        if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            sb.Append(Messages.MailReportEmail()); sb.Append(EngineSettings.Instance.NotificationSettings.Email); sb.Append(Environment.NewLine);
        }
        sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportFilesUploaded()); sb.Append(Status().TotalUploadedFileCount); sb.Append(Environment.NewLine);
		sb.Append(Messages.MailReportDeleteCount()); sb.Append(Status().TotalDeletedFileCount); sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportUploadSize()); sb.Append(Status().TotalUploadedFileSize); sb.Append(Environment.NewLine);
        sb.Append(Messages.MailReportOriginalProcessedDataSize()); sb.Append(GetBackupStatusText()); sb.Append(Environment.NewLine);
		sb.Append(Environment.NewLine);
        if (Plan().Actions != null)
        {
            bool flagAppendNewLine = false;
            if (Plan().Actions.Pre != null && Plan().Actions.Pre.Enabled && Plan().Actions.Pre.Executed)
            {
                sb.AppendFormat(Messages.MailReportPreCmdLine(), Plan().Actions.Pre.CommandLine);
                sb.Append(Environment.NewLine);
                sb.AppendFormat(Messages.MailReportPreActionState(), Plan().Actions.Pre.Failed ? Messages.MailReportFailed() : Messages.MailReportSucceeded());
                sb.Append(Environment.NewLine);
                flagAppendNewLine = true;
            }
            if (Plan().Actions.Post != null && Plan().Actions.Post.Enabled && Plan().Actions.Post.Executed)
            {
                sb.AppendFormat(Messages.MailReportPostCmdLine(), Plan().Actions.Post.CommandLine);
                sb.Append(Environment.NewLine);
                sb.AppendFormat(Messages.MailReportPostActionState(), Plan().Actions.Post.Failed ? Messages.MailReportFailed() : Messages.MailReportSucceeded());
                sb.Append(Environment.NewLine);
                flagAppendNewLine = true;
            }

            if (flagAppendNewLine)
                sb.Append(Environment.NewLine);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Checks in fixed order: synthetic not supported, missing cloud files, missing disk, volume
    /// mismatch; the first hit fails the run with an expected error, and otherwise the base rules
    /// apply.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool hasSomeFailed, out BaseError error)
    {
        if (cancelByOperationCanceledException)
        {
            error = new ExpectedError(Messages.ErrorRestartedDueToStartingTransfer());
            return ExecutionStatus.Failed;
        }

        if (cancelByMissngFilesException)
        {
            error = new ExpectedError(Messages.ErrorMissingFilesInCloudStorage());
            return ExecutionStatus.Failed;
        }


        if (!String.IsNullOrEmpty(errorDiskNotFound))
        {
            error = new ExpectedError(errorDiskNotFound);
            return ExecutionStatus.Failed;
        }

        if (!String.IsNullOrEmpty(volumeErrorMessage))
        {
            error = new ExpectedError(volumeErrorMessage);
            return ExecutionStatus.Failed;
        }

        return base.ResolveFinalStatus(hasSomeFailed, out error);
    }

    /// <summary>
    /// Called by a block-level item while it is in progress, so it blocks while the run is paused.
    /// </summary>
    void VersionItem_WaitRequested(object sender, EventArgs e)
    {
        WaitIfPaused(Messages.ItemWaitingForResume());
    }

    /// <summary>
    /// Blocks after each finished upload task while the run is paused.
    /// </summary>
    private void UploadManager_TaskFinished(object sender, EventArgs e)
    {
        WaitIfPaused(Messages.TaskFinishedWaitingForResume());
    }

    private void FileSearch_ItemRequested(object sender, EventArgs<BackupItem> e)
    {
        this.CheckFileSizeLimit(e.Params);
    }

    private void UploadManager_ItemCompleted(object sender, ItemEventArgs e)
    {
        // Completed queue items are read as file writers to get the version they produced.
        this.OnFileUploaded(((BackupFileWriter)e.GetItem()).GetFileVersion(), (BackupItem)e.GetItem());
    }

    private void FileSearch_VersionRecorded(object sender, EventArgs<FileVersionRecord> e)
    {
        this.OnFileUploaded(e.Params.GetFileVersion(), null);
    }

    /// <summary>
    /// Holds a block-level file to download and the backup version it belongs to.
    /// </summary>
    private class BlockBackupPair
    {
        private StoredFile blockFile;
        private BackupVersion version;

        public StoredFile GetBlockFile()
        {
            return blockFile;
        }

        public void SetBlockFile(StoredFile value)
        {
            blockFile = value;
        }

        public BackupVersion GetVersion()
        {
            return version;
        }

        public void SetVersion(BackupVersion value)
        {
            version = value;
        }
    }
}
