/*
 * Restores disk images from backup storage for a restore plan. It first loads the backup metadata
 * for the plan's point in time, taking it from local history when possible and otherwise
 * downloading it. The metadata decides whether a block-level or file-based restorer is used. For
 * each disk, the restorer opens the volume streams and the boot record, and then the abstract
 * PrepareSourceDisk and the queued runner work carry out the restore. When a
 * PreparingRequiredException arrives, the needed revision files are queued for remote restore and
 * the step is retried; a second such exception propagates. Streams and remote sessions are always
 * closed at the end, and the stored metadata and status feed the notifications and the text
 * report.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TorbeRo.Backup.DiskImage.blocklevel;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Base;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Exceptions;
using TorbeRo.Client.SG.MBS;
using WebService = TorbeRo.Backup.Engine.WebService;

#endregion

/// <summary>
/// Subclasses supply PrepareSourceDisk and may hook OnStarting, OnBeforeRestore and OnCompleted;
/// everything else in the restore sequence is fixed here.
/// </summary>
internal abstract class DiskImageRestore : CloudRestoreEngine
{
    /// <summary>
    /// Pairs a stored file with the backup version it was obtained for, so QueueRemoteRestores can
    /// build a restore message that uses that version's owner connection.
    /// </summary>
    private class RestoreFileEntry
    {
        /// <summary>
        /// Block Level File
        /// </summary>
        private StoredFile restoreFile;
        private BackupVersion version;

        public StoredFile RestoreFile
        {
            get { return this.restoreFile; }
            set { this.restoreFile = value; }
        }

        public BackupVersion Version
        {
            get { return this.version; }
            set { this.version = value; }
        }
    }

    /// <summary>
    /// Holds the same plan object given to the base constructor, kept with its disk-image type so
    /// the disk configuration and point in time can be read.
    /// </summary>
    protected RestoreDiskImagePlan DiskImagePlan;
    /// <summary>
    /// Assigned to every restore disk in RunBackupWork before any stream is opened, so a subclass
    /// that replaces it must do so before that point.
    /// </summary>
    protected CacheControlMode CacheControl = new DefaultCacheControl();

    /// <summary>
    /// Disk Image Backup History Item
    /// </summary>
    private DiskImageBackupData backupData;
    /// <summary>
    /// Collects every stored file queued for remote restore across all retries, so
    /// CompleteRemoteSessions can finish each session in the final cleanup.
    /// </summary>
    private readonly List<StoredFile> remoteFiles = new List<StoredFile>();

    protected DiskImageRestore(RestoreDiskImagePlan plan)
        : base(plan)
    {
        this.DiskImagePlan = plan;
    }

    /// <summary>
    /// An exception from the base check is rethrown unless ErrorPolicy.k() returns true; otherwise
    /// it is swallowed, and when EnvironmentInfo.ad() is true it is also logged and
    /// EnvironmentInfo.A(false) is called.
    /// </summary>
    protected override bool CheckLicenseAndAccount()
    {
        try
        {
            return base.CheckLicenseAndAccount(); 
        }
        catch (Exception ex)
        {
            if (!ErrorPolicy.k())
            {
                throw;
            }
            if (EnvironmentInfo.ad())
            {
                Logger.Info((object)LocalizedStrings.Messages.Eo(), ex);
                EnvironmentInfo.A(false);
            }
        }

        // Reached only when the base check threw and the exception was not rethrown, so the run
        // continues.
        return true;
    }

    protected override bool HasDeduplication
    {
        get { return true; }
    }

    /// <summary>
    /// Order matters: the runner and destination are set before the metadata download, and the
    /// metadata is loaded before the restorer is chosen, because BlockLevelBackup selects its type
    /// and the data is passed into it.
    /// </summary>
    protected override void RunBackupWork()
    {
        DiskImagePlan.Activate();

        OnStarting();

        PrepareBackup();

        EnsureRunner();

        Status().Save(ExecutionStatus.Running);

        Runner.SetDestination(DiskImagePlan.Destination);

        this.backupData = LoadBackupData();

        // The password is placed in the global advanced options before any volume or boot record
        // stream is opened.
        AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;

        Runner.SetDownloadWithRetry(true);

        DiskRestorer restorer = (backupData.BlockLevelBackup)
            ? (DiskRestorer)new BlockLevelRestoreOperation(this.Transfer, this.backupData, this.History, this.PlanConnection, new EncryptionKeyProvider(CurrentRestorePlan.EncryptionPassword), DiskImagePlan.SkipLostRevisions, this.CancelToken, false)
            : (DiskRestorer)new FileRestoreJob(this.Transfer, this.backupData, this.PlanConnection, this.CancelToken);

        OnBeforeRestore();

        // A plan with no disks stops the run with a fatal error before any work starts.
        if (!DiskImagePlan.RestoreDiskConfiguration.Any())
        {
            throw new DiskImageFatalException(LocalizedStrings.Messages.EP());
        }

        foreach (var restoreDisk in DiskImagePlan.RestoreDiskConfiguration)
        {
            restoreDisk.CacheControl = this.CacheControl;

            // Each volume's sector size comes from the volume, or from the disk geometry when the
            // volume reports 0. For example, volumes reporting 512 and 0 on a 4096-byte disk give
            // {512, 4096}, which is two values, so the disk is rejected.
            if (restoreDisk.RestoreVolumes.Select(volume => volume.SourceVolume.BytesPerSector != 0 ? volume.SourceVolume.BytesPerSector : volume.SourceDisk.Geometry.BytesPerSector).Distinct().Count() > 1)
            {
                throw new DiskImageFatalException(LocalizedStrings.Messages.Ep());
            }
        }

        // The flag is shared by both loops. Once it is set, any later PreparingRequiredException
        // is rethrown, so together the two phases retry at most once. If the first loop sets it,
        // the second loop prepares block revisions before its first attempt.
        var preparingRequired = false;

        try
        {
            // The first phase opens the volume and boot record streams for every disk, with one
            // retry after queuing the volume revision files.
            while (true)
            {
                try
                {
                    if (preparingRequired)
                    {
                        // On the retry, the volume files and boot records are fetched from remote
                        // storage before the streams are opened again.
                        PrepareVolumeRevisions(restorer);
                    }

                    foreach (var restoreDisk in DiskImagePlan.RestoreDiskConfiguration)
                    {
                        if (restoreDisk.RestoreVolumes.Select(volume => volume.SourceVolume.BytesPerSector != 0 ? volume.SourceVolume.BytesPerSector : volume.SourceDisk.Geometry.BytesPerSector).Distinct().Count() > 1)
                        {
                            throw new DiskImageFatalException(LocalizedStrings.Messages.Ep());
                        }

                        OpenVolumeStreams(restoreDisk, restorer);

                        Logger.Warn(LocalizedStrings.Messages.EQ());

                        // The boot record is opened only after all of that disk's volumes, so a
                        // PreparingRequiredException from any volume skips it.
                        restoreDisk.BootsectorStream = restorer.OpenBootRecord(restoreDisk.SourceDisk);
                    }
                    break;
                }
                catch (PreparingRequiredException)
                {
                    if (preparingRequired)
                    {
                        throw;
                    }

                    Logger.Info((object)LocalizedStrings.Messages.Eq());

                    preparingRequired = true;

                    // The retry opens the volume streams again, so those of this attempt are closed.
                    foreach (var restoreDisk in DiskImagePlan.RestoreDiskConfiguration)
                    {
                        CloseVolumeStreams(restoreDisk);
                    }
                }
            }
            // The second phase prepares each source disk and runs the queued work. On a retry, the
            // block revisions referenced by the now-open streams are queued first.
            while (true)
            {
                if (preparingRequired)
                {
                    // PrepareBlockRevisions reads versions from the open BlockLevelStream of each
                    // volume, so it needs the streams from the first phase.
                    PrepareBlockRevisions(restorer);
                }

                try
                {
                    try
                    {
                        foreach (var restoreDisk in DiskImagePlan.RestoreDiskConfiguration)
                        {
                            Status().Description = Resources.strPreparingTheSourceImageForRestore;
                            Status().SaveAlways();
                            PrepareSourceDisk(restoreDisk);
                        }

                        Status().Description = LocalizedStrings.Messages.Bn();
                        Status().SaveAlways(ExecutionStatus.CalculatingFileSize);

                        // RunQueuedWork rethrows a PreparingRequiredException that was recorded by
                        // a job, so job-level failures of this kind also reach the retry handler
                        // below.
                        RunQueuedWork();
                    }
                    catch (PreparingRequiredException)
                    {
                        if (preparingRequired)
                        {
                            throw;
                        }

                        Logger.Info((object)LocalizedStrings.Messages.ER());

                        preparingRequired = true;
                        
                        // Jumps back to the loop top, where the flag now triggers
                        // PrepareBlockRevisions; the finally below still runs first.
                        continue;
                    }
                    catch (Exception ex)
                    {
                        Logger.Info((object)ex.Message);
                        throw;
                    }

                    break;
                }
                finally
                {
                    // The description is cleared after every attempt, whether it succeeded,
                    // retried or failed.
                    Status().Description = string.Empty;
                    Status().SaveAlways();
                }
            }
        }
        finally
        {
            // Runs on success, failure and cancellation alike, so streams are released and remote
            // sessions are completed in every case.
            foreach (var restoreDisk in DiskImagePlan.RestoreDiskConfiguration)
            {
                CloseVolumeStreams(restoreDisk);
            }

            CompleteRemoteSessions(CancelToken);
        }

        // A cancelled run saves no final status here, so the last saved status remains.
        if (CancelToken == null || !CancelToken.Cancelled)
        {
            if (!Runner.GetFailedJobs().Any())
            {
                OnCompleted();

                // The final status is FinishedWithErrors when IsInterruptedState reports true, and
                // FinishedSuccessfully otherwise.
                Status().Save(Runner.GetFailedJobs().Any() ? ExecutionStatus.Error :
                    !IsInterruptedState() ? ExecutionStatus.FinishedSuccessfully : ExecutionStatus.FinishedWithErrors);
            }
            else
            {
                Status().Save(ExecutionStatus.Error);
            }
        }
    }

    /// <summary>
    /// Registers a progress handler through Runner.A that records the first job error of type
    /// PreparingRequiredException. After Runner.Run returns, that error is thrown so RunBackupWork
    /// can retry. Other job errors stay in the runner's failed jobs.
    /// </summary>
    protected virtual void RunQueuedWork()
    {
        Exception preparingException = null;

        Runner.A(new EventHandler<ProgressEventArgs>((sender, args) =>
        {
            // Only the first such error is kept; later ones are ignored.
            if (args.GetItem().GetError() is PreparingRequiredException && preparingException == null)
            {
                preparingException = args.GetItem().GetError();
            }
        }));

        Runner.Run();

        if (preparingException != null)
        {
            throw preparingException;
        }
    }

    protected abstract void PrepareSourceDisk(RestoreDisk restoreDisk);

    protected virtual void OnBeforeRestore()
    {
    }

    /// <summary>
    /// For each volume's block-level stream, every version index is mapped through the stream's
    /// VersionSource to a BackupVersion. Each disk's boot record version is added, null entries are
    /// dropped, and each remaining version's block-level file is requested for restore and queued.
    /// </summary>
    private void PrepareBlockRevisions(DiskRestorer restorer)
    {
        Logger.Info((object)LocalizedStrings.Messages.Er());

        var versions = DiskImagePlan.RestoreDiskConfiguration.SelectMany(restoreDisk =>
            restoreDisk.RestoreVolumes.SelectMany(volume =>
                {
                    var stream = volume.Stream as BlockLevelStream;
                    return stream.GetVersions().Select(index => ((VersionSource)stream.GetSource()).GetVersion(index));
                })
                .Concat(new[] { restorer.GetBootRecordVersion(restoreDisk.SourceDisk) })).Where(version => null != version).ToArray();

        var entries = new List<RestoreFileEntry>();

        foreach (var version in versions)
        {
            var restoreFile = Connection().GetBlockLevel2File(version, BaseConnection.BlockLevelFilePurpose.Restore);

            entries.Add(new RestoreFileEntry { RestoreFile = restoreFile, Version = version });
        }

        QueueRemoteRestores(entries, Transfer);

        Logger.Info((object)LocalizedStrings.Messages.ES());
    }

    /// <summary>
    /// Resolves versions from volume file names rather than streams, because it runs before the
    /// streams are opened. The query is lazy and is evaluated during the foreach below.
    /// </summary>
    private void PrepareVolumeRevisions(DiskRestorer restorer)
    {
        Logger.Info((object)LocalizedStrings.Messages.Es());

        var versions = DiskImagePlan.RestoreDiskConfiguration.SelectMany(restoreDisk =>
                restoreDisk.RestoreVolumes.Select(volume => restorer.GetFileVersion(volume.SourceDisk.GetVolumeFileName(volume.SourceVolume, HistoryPathHelper.DiskImageFolderName), false))
                    .Concat(new[] { restorer.GetBootRecordVersion(restoreDisk.SourceDisk) })).Where(version => null != version);

        var entries = new List<RestoreFileEntry>();

        foreach (var version in versions)
        {
            var restoreFile = Connection().GetBlockLevel2File(version, BaseConnection.BlockLevelFilePurpose.Restore);

            entries.Add(new RestoreFileEntry { RestoreFile = restoreFile, Version = version });
        }

        QueueRemoteRestores(entries, Transfer);

        Logger.Info((object)LocalizedStrings.Messages.ET());
    }

    protected virtual void OnStarting()
    {
    }

    protected virtual void OnCompleted()
    {
    }

    #region Private Restore Functions

    /// <summary>
    /// A volume that needs resizing or excluding, or a disk whose cache access level is NotUsed, is
    /// opened with Read access; every other volume is opened with Archive access.
    /// </summary>
    private void OpenVolumeStreams(RestoreDisk restoreDisk, DiskRestorer restorer)
    {
        foreach (var volume in restoreDisk.RestoreVolumes)
        {
            var accessMode = volume.IsNeedResizeOrExclude || restoreDisk.CacheControl.AccessLevel == CacheAccessLevel.NotUsed ? AccessMode.Read : AccessMode.Archive;

            var volumeFileName = volume.SourceDisk.GetVolumeFileName(volume.SourceVolume, HistoryPathHelper.DiskImageFolderName);

            volume.Stream = restorer.OpenVolume(volumeFileName, volume.SourceVolume, accessMode, restoreDisk.CacheControl);
        }
    }

    /// <summary>
    /// Disposes each stream and sets it to null, so a later call, such as the final cleanup after a
    /// retry, touches only streams opened since.
    /// </summary>
    private void CloseVolumeStreams(RestoreDisk restoreDisk)
    {
        foreach (var volume in restoreDisk.RestoreVolumes)
        {
            if (null != volume.Stream)
            {
                volume.Stream.Dispose();
            }
            volume.Stream = null;
        }
    }

    /// <summary>
    /// Queues a single metafile download into the target stream and runs the runner. A failed job
    /// throws its own error, or a formatted message with the path when it has none.
    /// </summary>
    private void DownloadMetafile(string path, BackupVersion version, Stream target)
    {
        var download = new BackupMetafileDownload(path, target, LocalizedStrings.Messages.Bn(), version, version.CompressedSize);

        // Only when EnvironmentInfo.ad() is true is the runner given RestoreAvailable and
        // Limits.RestoreLimit before the download.
        if (EnvironmentInfo.ad())
        {
            Runner.A(RestoreAvailable);
            Runner.a(Limits.RestoreLimit);
            Runner.c(false);
        }

        Runner.Add(download);
        Runner.Run();

        if (Runner.GetFailedJobs().Contains(download))
        {
            if (download.GetError() != null)
            {
                throw download.GetError();
            }
            else
            {
                throw new Exception(string.Format(LocalizedStrings.Messages.cS(), path));
            }
        }

        // With EnvironmentInfo.ad() true, Runner.G() returning true ends the restore with the
        // restore-limit message showing the formatted limit.
        if (Runner.G() && EnvironmentInfo.ad())
        {
            throw new Exception(string.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.Format(Limits.RestoreLimit)));
        }
    }
    #endregion

    /// <summary>
    /// Local history is used when the metadata version is a FileVersionRecord and history returns
    /// data for it. Otherwise the metafile is downloaded into memory and deserialized.
    /// </summary>
    private DiskImageBackupData LoadBackupData()
    {
        var version = GetMetadataVersion();

        DiskImageBackupData data = null;

        if (History != null && (version as FileVersionRecord) != null)
        {
            var record = (FileVersionRecord) version;
            data = History.GetBackupData(record.GetFileVersion());
        }

        if (data == null)
        {
            var memoryStream = new MemoryStream();
            DownloadMetafile(DiskImageBackupData.GetDiskImageMetadataPath(), version, memoryStream);
            // Wrapping the downloaded bytes in a new stream starts reading at position 0, because
            // the download left the first stream positioned at its end.
            data = SerializeHelper<DiskImageBackupData>.FromStream(new MemoryStream(memoryStream.ToArray()));
        }

        return data;
    }

    /// <summary>
    /// Looks up the metadata file entry and then its version at the plan's PointInTimeUTC. A
    /// missing entry or a missing version throws a message naming both the path and the time.
    /// </summary>
    protected BackupVersion GetMetadataVersion()
    {
        var metadataPath = DiskImageBackupData.GetDiskImageMetadataPath();

        var fileEntry = Transfer.GetFileEntry(metadataPath);
        if (fileEntry == null)
        {
            throw new Exception(string.Format(LocalizedStrings.Messages.dQ(), metadataPath, DiskImagePlan.PointInTimeUTC));
        }
        var version = fileEntry.FindVersion(DiskImagePlan.PointInTimeUTC);
        if (version == null)
        {
            throw new Exception(string.Format(LocalizedStrings.Messages.dq(), metadataPath, DiskImagePlan.PointInTimeUTC));
        }
        return version;
    }

    /// <summary>
    /// Locking on the status object keeps the description change and its save together when several
    /// callers report progress at once.
    /// </summary>
    public void SetProgressDescription(string description)
    {
        PlanStatus status = Status();
        lock (status)
        {
            status.Description = description;
            status.SaveAlways();
        }
    }

    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// The end-user notification reports the metadata from backupData together with the file count
    /// and size from the status. A failed send is logged only when the notification was meant for
    /// the end user.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {
        var notification = new BackupNotificationSystemImage();

        FillClientNotification(notification);

        notification.BackupType = SystemImageBackupType.Restore;
        notification.Compressed = backupData.Compressed;
        notification.Encrypted = backupData.Encrypted;
        notification.CompressedSize = backupData.CompressedSize;
        // The creation date is formatted with the current culture, so its text depends on the
        // machine's regional settings.
        notification.CreateDateUTC = backupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
        notification.FilesCount = Status().TotalUploadedFileCount;
        notification.OriginalSize = Status().DataSize;

        if (!BackupNotification2Proxy.BackupSystemImageNotification(notification, CancelToken)
            && notification.SendNotificationToEndUser)
        {
            Logger.Error(LocalizedStrings.Messages.Cz());
        }
    }

    protected override BackupObjectTypes GetBackupObjectType()
    {
        return BackupObjectTypes.DiskImageBackup;
    }

    /// <summary>
    /// Builds the web-service version of the same restore notification and sends it through
    /// NotificationService; the result of the send is not checked.
    /// </summary>
    protected override void SendEmailNotification()
    {
        var notification = new WebService.BackupNotificationSystemImage();

        FillWebNotification(notification);

        notification.BackupType = WebService.SystemImageBackupType.Restore;
        notification.Compressed = backupData.Compressed;
        notification.Encrypted = backupData.Encrypted;
        notification.CompressedSize = backupData.CompressedSize;
        notification.CreateDateUTC = backupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
        notification.FilesCount = Status().TotalUploadedFileCount;
        notification.OriginalSize = Status().DataSize;

        NotificationService.BackupSystemImageNotification(notification);
    }

    /// <summary>
    /// Sets the system image details on the report returned by BuildReport, using the same metadata
    /// and status values as the other notifications.
    /// </summary>
    protected override void SendSmtpNotification()
    {
        var report = BuildReport();

        report.SetBackupSystemImage(backupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture), WebService.SystemImageBackupType.Restore, Status().DataSize, backupData.CompressedSize, backupData.Compressed, backupData.Encrypted, Status().TotalUploadedFileCount);
    }

    protected override string GetEventLogMessage()
    {
        // Uses the static report builder with this run's plan, status and status text.
        return DiskImageRestore.BuildReport(Plan(), Status(), this.GetBackupStatusText());
    }

    /// <summary>
    /// Builds one line per label and value: product, version, plan, path, bucket, elapsed time,
    /// counts, sizes and result. The user name and email lines appear only when those settings are
    /// non-empty.
    /// </summary>
    internal static string BuildReport(BasePlan plan, PlanStatus status, string label)
    {
        var builder = new StringBuilder();

        builder.Append(LocalizedStrings.Messages.cA());
        builder.Append(EngineSettings.ProductName);
        builder.Append(Environment.NewLine);
        builder.Append(LocalizedStrings.Messages.ca());
        builder.Append(EngineSettings.GetEngineVersion());
        builder.Append(Environment.NewLine);
        builder.Append(LocalizedStrings.Messages.cB());
        builder.Append(plan.Name);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.cb());
        builder.Append(plan.GetActualConnection().BackupPath);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.cC());
        builder.Append(plan.GetActualConnection().Bucket);
        builder.Append(Environment.NewLine);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.cc());
        builder.Append(TordaFenLogger.TimeSpanToString(status.ElapsedTime));
        builder.Append(Environment.NewLine);

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            builder.Append(LocalizedStrings.Messages.cD());
            builder.Append(EngineSettings.Instance.NotificationSettings.UserName);
            builder.Append(Environment.NewLine);
        }

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            builder.Append(LocalizedStrings.Messages.cd());
            builder.Append(EngineSettings.Instance.NotificationSettings.Email);
            builder.Append(Environment.NewLine);
        }

        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.Et());
        builder.Append(status.TotalFileCount);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.EU());
        builder.Append(status.TotalUploadedFileCount);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.cf());
        builder.Append(status.TotalFailedFileCount);
        builder.Append(Environment.NewLine);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.Eu());
        builder.Append(status.TotalDataSize);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.EV());
        builder.Append(status.TotalUploadedFileSize);
        builder.Append(Environment.NewLine);

        builder.Append(LocalizedStrings.Messages.cI());
        builder.Append(label);
        builder.Append(Environment.NewLine);
        builder.Append(Environment.NewLine);

        // Pre and post actions are listed only when they exist, are enabled and were executed. A
        // blank line follows them only if at least one was listed.
        if (plan.Actions != null)
        {
            var hasActions = false;
            if (plan.Actions.Pre != null && (plan.Actions.Pre.Enabled && plan.Actions.Pre.Executed))
            {
                builder.AppendFormat(LocalizedStrings.Messages.cJ(), plan.Actions.Pre.CommandLine);
                builder.Append(Environment.NewLine);
                // The result word is chosen from the action's Failed flag.
                builder.AppendFormat(LocalizedStrings.Messages.cj(), plan.Actions.Pre.Failed ? LocalizedStrings.Messages.ck() : LocalizedStrings.Messages.cK());
                builder.Append(Environment.NewLine);
                hasActions = true;
            }

            if (plan.Actions.Post != null && (plan.Actions.Post.Enabled && plan.Actions.Post.Executed))
            {
                builder.AppendFormat(LocalizedStrings.Messages.cL(), plan.Actions.Post.CommandLine);
                builder.Append(Environment.NewLine);
                builder.AppendFormat(LocalizedStrings.Messages.cl(), plan.Actions.Post.Failed ? LocalizedStrings.Messages.ck() : LocalizedStrings.Messages.cK());
                builder.Append(Environment.NewLine);
                hasActions = true;
            }
            if (hasActions)
            {
                builder.Append(Environment.NewLine);
            }
        }

        return builder.ToString();
    }

    /// <summary>
    /// Only entries whose stored file implements IRemoteSession are queued, each as a
    /// FileRestoreMessage that uses its version owner's connection, and each is remembered in
    /// remoteFiles. The runner is run only when at least one entry was queued.
    /// </summary>
    private void QueueRemoteRestores(List<RestoreFileEntry> entries, HistoryComparer comparer)
    {
        var queued = false;
        for (var index = 0; index < entries.Count; index++)
        {
            if (entries[index].RestoreFile is IRemoteSession)
            {
                Logger.Info(LocalizedStrings.Messages.Ev(), ((FileRestoreTask)entries[index].RestoreFile).GetStoragePath());
                var version = entries[index].Version;
                var message = new FileRestoreMessage(entries[index].RestoreFile, version, version.GetOwner().GetConnection());
                Runner.Add(message);
                queued = true;
                remoteFiles.Add(entries[index].RestoreFile);
            }
        }

        if (queued)
        {
            Runner.Run();
        }
    }

    /// <summary>
    /// Calls KJ on each remote session with the given cancelable. Errors are logged and swallowed,
    /// so one failing session does not stop the rest or replace an exception already leaving
    /// RunBackupWork.
    /// </summary>
    private void CompleteRemoteSessions(ICancelable cancelable)
    {
        if (this.remoteFiles.Count > 0)
        {
            for (var i = 0; i < remoteFiles.Count; i++)
            {
                try
                {
                    ((IRemoteSession)remoteFiles[i]).KJ(cancelable, null);
                }
                catch (Exception ex)
                {
                    Logger.Info(LocalizedStrings.Messages.EW(), ex.Message);
                }
            }
        }
    }
}
