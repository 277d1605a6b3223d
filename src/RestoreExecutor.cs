/*
 * Runs a single restore plan from start to finish. RunBackupWork sets up the Runner from the plan,
 * then picks one branch, either a deferred start or the plan type, to queue what must be
 * downloaded. It runs the Runner, removes PostgreSQL service files, and raises an error if the
 * restore quota was exceeded. Any item that cannot be found goes through AddError, which records a
 * failed download and flags the Runner. When the run ends, the dedup record gets the final result
 * if dedup is enabled. In MBSMode a JSON report of the download results is uploaded, and its link
 * goes into the client notification. alternativeDestination caches the versioned PostgreSQL
 * destination so that queuing and service-file cleanup use the same folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Deduplication;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.WindowsServer;
using TorbeRo.Base;
using TorbeRo.Base.Encryption;
using TorbeRo.Base.StreamImpl;

internal class RestoreExecutor : CloudRestoreEngine
{
    /// <summary>
    /// Set in InitializeRun only when dedup is enabled, so it stays null otherwise. OnRunCompleted
    /// reads it under the same condition, and GetDestination checks it for null before writing the
    /// database name.
    /// </summary>
    private ExecutionHistory dedupHistory;
    /// <summary>
    /// Stays empty until GetDestination first computes the versioned PostgreSQL path. After that,
    /// GetDestination and GetDestinationDatabasePath both return this cached value without
    /// recomputing it.
    /// </summary>
    private string alternativeDestination;

    /// <summary>
    /// An explicit cast, so a CurrentRestorePlan of any other type throws InvalidCastException on
    /// first use.
    /// </summary>
    private RestorePlan RestorePlan
    {
        get
        {
            return (RestorePlan) CurrentRestorePlan;
        }
    }

    /// <summary>
    /// Filled by CreateDetailedReportLink during OnBeforeFinish and read by
    /// SendCommonFinishedNotification. It stays empty outside MBSMode, when the upload does not
    /// finish, or when report creation throws.
    /// </summary>
    private string detailedReportLink = string.Empty;

    /// <summary>
    /// The status is saved as Running as soon as the executor is built, before any work is
    /// prepared.
    /// </summary>
    public RestoreExecutor(RestorePlan plan) : base(plan)
    {
        Status().Save(ExecutionStatus.Running);
    }

    /// <summary>
    /// Each stage checks InterruptedReason, so an interruption raised during preparation skips both
    /// the status reset and the whole restore. The try block covers every branch, so the Runner is
    /// disposed and history unloaded whether the restore finishes, throws, or returns early.
    /// </summary>
    protected override void RunBackupWork()
    {
        PrepareBackup();
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            // Clears any description left by preparation before Running is saved again.
            Status().Description = string.Empty;
            Status().Save(ExecutionStatus.Running);
        }

        if (InterruptedReason == EngineInterruptedReason.None)
        {
            try
            {
                // Must come before any Runner property is set, because every line below
                // dereferences Runner.
                EnsureRunner();
                Runner.Destination = RestorePlan.Destination;
                Runner.RenameExistingFilesBeforeOverride = RestorePlan.RenameExistingFilesBeforeOverride;
                Runner.OnlyNewFiles = RestorePlan.OnlyNewFiles;
                Runner.RestoreToOriginalLocation = RestorePlan.RestoreToOriginalLocation;
                // Quota limits are applied only when enabled. The Runner's own bandwidth
                // notification is turned off; an exceeded quota is instead reported by the
                // exception thrown after the run.
                if(EnvironmentInfo.IsRestoreQuotaEnabled)
                {
                    Runner.SetPlan(RestoreAvailable);
                    Runner.SetBandwidthLimit(Limits.RestoreLimit);
                    Runner.ShowNotificationWhenBandwidthLimitExceeds = false;
                }
                Runner.PointInTime = RestorePlan.PointInTime;
                Runner.UseBackupDate = RestorePlan.UseBackupDate;
                Runner.RestoreFromPointInTime = RestorePlan.RestoreFromPointInTime;
                Runner.RestoreDeletedFiles = RestorePlan.RestoreDeletedFiles;
                Runner.SkipExistingFiles = RestorePlan.SkipExistingFiles;

                // For file system storage, the share is connected before any history lookup goes
                // through the connection.
                if (Transfer.AccountConnection is FileSystemConnection)
                {
                    EngineSettings.Instance.FindShareAndConnect(((FileSystemConnection)Transfer.AccountConnection).PathForShareConnect);
                } 

                // IsStartDeferred returning true sends the run down the path that restores from
                // recorded download results. Each entry is matched to the newest version at or
                // before its recorded modified date.
                if (IsStartDeferred())
                {
                    // Reads this plan's recorded download results with no lower date bound, since
                    // DateTime.MinValue is passed.
                    var pcbmDatas = ErrorReporter.GetBackedUpFileData(Plan().ID, OperationTypes.Download, true, false, true, DateTime.MinValue, null);
                    var backupHistoryList = new List<BackupVersionBase>();
                    foreach (var pcbmData in pcbmDatas)
                    {
                        // When no history exists, the single-argument AddError is used, which also
                        // sets SyncRequired on the Runner.
                        var ch = Transfer.GetBddf(pcbmData.FileName);
                        if (ch == null)
                            AddError(pcbmData.FileName);
                        else
                        {
                            // An entry with history but no version at or before its date is
                            // skipped without recording an error.
                            var pcbm = ch.GetLastBddf(pcbmData.ModifiedDate);
                            if (pcbm != null)
                                backupHistoryList.Add(pcbm);
                        }
                    }
                    Runner.AddBddfInfo(backupHistoryList);
                }
                else if (this.RestorePlan.RestorePlanType == RestorePlanType.WindowsImage || this.RestorePlan.RestorePlanType == RestorePlanType.WindowsImageSoftware)
                {
                    var files = new PathSelection(Transfer);
                    files.Paths.Add(HistoryPathHelper.SystemImageFolderName);
                    var systemImageHistory = SystemImageLocator.Create(Transfer.AccountConnection, Transfer.AccountPath);
                    var kind = SystemImageBackupKinds.FullWithSoftware;
                    if (this.RestorePlan.RestorePlanType == RestorePlanType.WindowsImageSoftware)
                        kind = SystemImageBackupKinds.FullWithoutSoftware;
                    // The image set is looked up at the plan's point in time converted to UTC. If
                    // none is found, one generic error is recorded and nothing is queued for this
                    // branch.
                    var image = systemImageHistory.GetImageSet(kind, RestorePlan.PointInTime.ToUniversalTime());
                    if (image == null)
                        AddError(Resources.strErrorFilesNotFoundForRestore);
                    else
                    {
                        // Each part is resolved in two steps: first its history, then the last
                        // version at or before the part's UTC modified date. A failure at either
                        // step records an error with that date, and the loop moves on to the next
                        // part.
                        foreach (var part in image.PartFiles)
                        {
                            var historyPart = Transfer.GetBddf(part.HistoryPath);
                            if (historyPart == null)
                                AddError(part.HistoryPath, part.DateModifiedUTC);
                            else
                            {
                                var backupHistory = historyPart.GetLastBddf(part.DateModifiedUTC);
                                if (backupHistory == null)
                                    AddError(part.HistoryPath, part.DateModifiedUTC);
                                else
                                {
                                    string dirSubPath;
                                    // Parts whose history type resolves to the unknown folder name
                                    // are skipped silently. For the rest, the returned sub path is
                                    // appended to the plan destination, so each part lands in its
                                    // own subfolder.
                                    var historyType = ItemFactory.GetSystemImageHistoryType(part.HistoryPath, image.ImageFilePath, out dirSubPath);
                                    if (string.Compare(historyType, ItemFactory.UnknownFolderName, StringComparison.OrdinalIgnoreCase) != 0)
                                    {
                                        var destination = RestorePlan.Destination;
                                        if (!String.IsNullOrEmpty(dirSubPath))
                                            destination = BackupPathHelper.Combine(destination, dirSubPath);
                                        Runner.AddBddfInfo(backupHistory, destination, historyType);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.RestorePlan.RestorePlanType == RestorePlanType.VM && this.RestorePlan.RestoreType != RestoreType.Bmr)
                {
                    var vmh = HostConnectionFactory.Create(Transfer.AccountConnection, Transfer.AccountPath);
                    foreach (var planItem in this.RestorePlan.Items)
                    {
                        HostType hostType;
                        string diskName;

                        // The plan item's local path is turned into a history path and parsed into
                        // the VM history path and disk name used for the two lookups below.
                        var vmParsedPath = LocalPathResolver.Parse(HistoryPathHelper.GetHistoryPathFromLocal(planItem.Path, null, null), out diskName, out hostType);

                        // An ordinal, case-sensitive match. SingleOrDefault throws
                        // InvalidOperationException if more than one disk pair shares the path.
                        var vmDiskPair = vmh.Disks.SingleOrDefault(a => string.CompareOrdinal(a.HistoryPath, vmParsedPath) == 0);
                        if (vmDiskPair == null)
                        {
                            AddError(planItem.Path);
                            continue;
                        } 

                        // Each missing link (disk pair, disk, snapshot) records an error for that
                        // plan item and skips to the next item, so other VMs are still restored.
                        var vmDisk = vmDiskPair.Items.SingleOrDefault(a => string.CompareOrdinal(a.DiskName, diskName) == 0);
                        if (vmDisk == null)
                        {
                            AddError(planItem.Path);
                            continue;
                        } 

                        // The snapshot is chosen by the plan's PointInTime as given. Only in this
                        // case is the error recorded with that time rather than the current time.
                        var snapshot = vmDisk.GetVMSnapShot(this.RestorePlan.PointInTime);
                        if (snapshot == null)
                        {
                            AddError(planItem.Path, this.RestorePlan.PointInTime);
                            continue;
                        }

                        // Parts are resolved the same way as in the image branch, but the history
                        // type and sub path come from LocalPathResolver.
                        foreach (var part in snapshot.Items)
                        {
                            var historyPart = Transfer.GetBddf(part.HistoryPath);
                            if (historyPart == null)
                                AddError(part.HistoryPath, part.DateModifiedUTC);
                            else
                            {
                                var backupHistory = historyPart.GetLastBddf(part.DateModifiedUTC);
                                if (backupHistory == null)
                                    AddError(part.HistoryPath, part.DateModifiedUTC);
                                else
                                {
                                    string dirSubPath;
                                    var historyType = LocalPathResolver.GetHistoryType(part.HistoryPath, out dirSubPath);
                                    if (string.Compare(historyType, LocalPathResolver.UnknownFolderName, StringComparison.OrdinalIgnoreCase) != 0)
                                    {
                                        var destination = RestorePlan.Destination;
                                        if (!String.IsNullOrEmpty(dirSubPath))
                                            destination = BackupPathHelper.Combine(destination, dirSubPath);
                                        Runner.AddBddfInfo(backupHistory, destination, historyType);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (this.RestorePlan.RestorePlanType == RestorePlanType.PostgreSQL && this.RestorePlan.RestoreType != RestoreType.Bmr)
                {
                    var sh = PostgreSqlBackupLocator.Create(Transfer.AccountConnection, Transfer.AccountPath);
                    var snapshot = sh.GetPostgreSQLSnapshot(this.RestorePlan.PointInTime);
                    // A missing snapshot gets one retry. The first miss sets SyncBeforeRun and
                    // reruns the whole method; if the snapshot is still missing, the second call
                    // throws. The return stops this outer call from continuing with a null
                    // snapshot.
                    if (snapshot == null)
                    {
                        if (Plan().SyncBeforeRun)
                            throw new Exception(Resources.strErrorFilesNotFoundForRestore);

                        Plan().SyncBeforeRun = true;

                        RunBackupWork();
                        
                        return;
                    }

                    // Computes and caches the versioned destination. The folder structure is
                    // created before any part is queued.
                    var destination = GetDestination(snapshot);
                    snapshot.CreateEmptyFolders(destination);
                    
                    foreach (var part in snapshot.Items)
                    {
                        var historyPart = Transfer.GetBddf(part.HistoryPath);
                        if (historyPart == null)
                            AddError(part.HistoryPath, part.DateModifiedUTC);
                        else
                        {
                            var lastHistoryItem = historyPart.GetLastBddf(part.DateModifiedUTC);
                            if (lastHistoryItem == null)
                                AddError(part.HistoryPath, part.DateModifiedUTC);
                            else
                            {
                                string dirSubPath;
                                var historyType = PostgreSqlFileNames.GetHistoryType(part.HistoryPath, out dirSubPath);
                                if (string.Compare(historyType, PostgreSqlFileNames.UnknownFolderName, StringComparison.OrdinalIgnoreCase) != 0)
                                {
                                    // A per-part copy is used so that one part's sub path is not
                                    // carried into the next part's destination.
                                    var partDestination = destination;
                                    if (!String.IsNullOrEmpty(dirSubPath))
                                        partDestination = BackupPathHelper.Combine(partDestination, dirSubPath);
                                    Runner.AddBddfInfo(lastHistoryItem, partDestination, historyType);
                                }
                            }
                        }
                    }
                }
                else if(this.RestorePlan.RestorePlanType == RestorePlanType.Esx)
                {
                    // Only the first plan item is used. With no items nothing is queued and no
                    // error is raised, and a path that fails to parse is treated the same way.
                    if (this.RestorePlan.Items.Count > 0)
                    {
                        var vmFilePath = this.RestorePlan.Items[0].Path;
                        string fullVMFilePath;
                        DateTime pointInTimeUTC;
                        string sSnapshotInfo;
                        string dirSubPath;
                        if (CloudPathResolver.Parse(vmFilePath, out fullVMFilePath, out pointInTimeUTC, out sSnapshotInfo, out dirSubPath))
                        {
                            var vmDir = CloudPathResolver.GetParentDir(fullVMFilePath);

                            var esxHistory = new BackupStoreProvider(Transfer);

                            // The VM owner is looked up by the full VM file path parsed from the
                            // item. No owner means the restore cannot continue, so it throws.
                            var vmOwner = esxHistory.GetVmOwnerPath(fullVMFilePath);

                            if (vmOwner == null)
                                throw new Exception(Resources.strErrorFilesNotFoundForRestore);

                            VimSnapshotDescription snapShotToRestore = null;

                            Logger.Trace("Searching for snapshots with timestamp equal to {0}", this.RestorePlan.PointInTime);

                            // The search runs from the newest index back and needs an exact match
                            // with the time parsed from the item path. If two snapshots share that
                            // time, the one with the higher index wins.
                            for(var i = vmOwner.Snapshots.Count - 1; i >= 0;--i)
                            {
                                if (vmOwner.Snapshots[i].CreatedUTC == pointInTimeUTC)
                                {
                                    snapShotToRestore = vmOwner.Snapshots[i];
                                    break;
                                }
                            }

                            if (snapShotToRestore == null)
                                throw new Exception(Resources.strErrorFilesNotFoundForRestore);

                            Logger.Trace("Found snapshot with timestamp {0}", snapShotToRestore.CreatedUTC);

                            // The sub path from the item path is split on backslashes into the
                            // segments FindFolder and FindFile walk.
                            var pathParts = dirSubPath.Split('\\');

                            List<IVmFile> fileList = new List<IVmFile>();

                            // A snapshot with no folders and no files has not been loaded yet. It
                            // is loaded with the plan's password and refreshed before the search.
                            if (snapShotToRestore.Folders.Count == 0 && snapShotToRestore.Files.Count == 0)
                            {
                                snapShotToRestore.Load(false, this.RestorePlan.EncryptionPassword, CancelToken);
                                snapShotToRestore.Refresh();
                            }

                            // The sub path is treated as a folder first. If no folder matches, it
                            // is treated as a single file, added when found.
                            var rootFolder = snapShotToRestore.FindFolder(pathParts);
                            if (rootFolder == null)
                            {
                                var fileItem = snapShotToRestore.FindFile(pathParts);
                                if (fileItem != null) fileList.Add(fileItem);
                            }
                            else
                            {
                                // A breadth-first walk that collects every file in the matched
                                // folder's subtree. The cast assumes each child folder is a
                                // VmFolder and throws InvalidCastException otherwise.
                                var folders = new Queue<VmFolder>();
                                folders.Enqueue(rootFolder);
                                while (folders.Count > 0)
                                {
                                    var folder = folders.Dequeue();
                                    fileList.AddRange(folder.Files);
                                    foreach (var childFolder in folder.Folders)
                                    {
                                        folders.Enqueue((VmFolder)childFolder);
                                    }
                                }
                            }

                            if (fileList.Count == 0)
                                throw new Exception(Resources.strErrorFilesNotFoundForRestore);

                            // Files are grouped by disk index. A file with no disk file at the
                            // plan's UTC point in time is left out without an error.
                            Dictionary<int, List<VimVmFile>> diskGroups = new Dictionary<int, List<VimVmFile>>();
                            foreach (var fileItem in fileList)
                            {
                                var diskFile = fileItem.ResolveDiskFile(this.RestorePlan.PointInTimeUTC);

                                if (diskFile == null)
                                    continue;

                                if (!diskGroups.ContainsKey(diskFile.Disk.Index))
                                    diskGroups[diskFile.Disk.Index] = new List<VimVmFile>();
                                diskGroups[diskFile.Disk.Index].Add(diskFile);
                            }

                            // Trailing backslashes are removed, and if a backslash remains, the
                            // last segment is dropped. For example, Disks\Disk1\a.vmdk\ becomes
                            // Disks\Disk1\a.vmdk and then Disks\Disk1 before GetSubPath is called.
                            // A single segment is passed whole.
                            var originalVmRestorePath = dirSubPath.TrimEnd('\\');
                            if (originalVmRestorePath.Contains('\\'))
                                originalVmRestorePath = CloudPathResolver.GetSubPath(fullVMFilePath, pointInTimeUTC, originalVmRestorePath.Substring(0, originalVmRestorePath.LastIndexOf('\\')));
                            else
                                originalVmRestorePath = CloudPathResolver.GetSubPath(fullVMFilePath, pointInTimeUTC, originalVmRestorePath);

                            // Indexes below generation 3 get one Downloader per disk group, each
                            // using that disk's stored encryption settings with the plan's
                            // password put in. Later generations get one MultiDownloader for all
                            // files, given only the password.
                            if (vmOwner.Index.GetVimVersion().Generation < 3)
                            {
                                foreach (var group in diskGroups)
                                {
                                    var vmFilesStoreLocation = new List<Tuple<VimVmFile, string>>();
                                    foreach (var f in group.Value)
                                        vmFilesStoreLocation.Add(GetRestoreLocation(f,
                                                        sSnapshotInfo,
                                                        originalVmRestorePath));

                                    CompressionAlgorithm compression;
                                    EncryptionSettings encryptionSettings = esxHistory.Settings.GetEncryptionSettings(group.Key, out compression);
                                    encryptionSettings.Password = this.RestorePlan.EncryptionPassword;

                                    var downloader = new Downloader(Status(), esxHistory, encryptionSettings, vmDir, group.Key, vmFilesStoreLocation, new BackupVersion(esxHistory));

                                    Runner.AddDownloader(downloader);
                                }
                            }
                            else
                            {
                                var vmFilesStoreLocation = new List<Tuple<VimVmFile, string>>();
                                foreach (var group in diskGroups)
                                {
                                    foreach (var f in group.Value)
                                        vmFilesStoreLocation.Add(GetRestoreLocation(f,
                                                        sSnapshotInfo,
                                                        originalVmRestorePath));
                                }

                                var downloader = new MultiDownloader(Status(),
                                    esxHistory,
                                    this.RestorePlan.EncryptionPassword,
                                    vmDir,
                                    vmFilesStoreLocation,
                                    new BackupVersion(esxHistory));
                                Runner.AddDownloader(downloader);
                            }
                        }
                    }
                }
                else
                {
                    // The generic branch needs at least one item or one version, otherwise it
                    // throws. Items are queued as one path selection, and versions are resolved
                    // one by one.
                    if(this.RestorePlan.Items.Count == 0 && this.RestorePlan.Versions.Count == 0)
                        throw new Exception(Resources.strErrorFilesNotFoundForRestore);

                    if (this.RestorePlan.Items.Count > 0)
                    {
                        var items = new PathSelection(Transfer);
                        foreach (var planItem in this.RestorePlan.Items)
                        {
                            items.Paths.Add(planItem.Path);
                        }
                        Runner.Add(items);
                    }

                    if (this.RestorePlan.Versions.Count > 0)
                    {
                        var bddfs = new List<BackupVersion>();
                        foreach (var vi in this.RestorePlan.Versions)
                        {
                            // Each version is resolved to the last one at or before its
                            // ModifyDate. Either lookup failing records an error with that date
                            // and does not stop the other versions.
                            var dir = Transfer.GetBddf(HistoryPathHelper.GetHistoryPathFromLocal(vi.Path, null, null));
                            if (dir == null)
                            {
                                AddError(vi.Path, vi.ModifyDate);
                                continue;
                            }

                            var bddf = dir.GetLastBddf(vi.ModifyDate);
                            if (bddf != null)
                                bddfs.Add(bddf);
                            else
                                AddError(vi.Path, vi.ModifyDate);
                        }
                        Runner.Add(bddfs);
                    }

                }

                // AddError does not set InterruptedReason, so the Runner still runs when some
                // files were reported missing.
                if (InterruptedReason == EngineInterruptedReason.None)
                    Runner.Run();

                // After a successful PostgreSQL restore, each listed service file is deleted from
                // the database destination. GetDestinationDatabasePath returns the same folder
                // cached while queuing.
                if (InterruptedReason == EngineInterruptedReason.None && this.RestorePlan.RestorePlanType == RestorePlanType.PostgreSQL && this.RestorePlan.RestoreType != RestoreType.Bmr)
                {
                    var serviceFiles = new[]
                    {
                        LocalizedStrings.Messages.PostgreSqlServiceFile01(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile02(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile03(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile04(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile05(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile06(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile07(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile08(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile09(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile10(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile11(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile12(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile13(),
                        LocalizedStrings.Messages.PostgreSqlServiceFile14()
                    };
                    foreach (var serviceFile in serviceFiles)
                    {
                        var serviceFilePath = BackupPathHelper.Combine(GetDestinationDatabasePath(), serviceFile);
                        ArchiveStore.Delete(serviceFilePath, false);
                    }
                }

                // The quota is checked only after the run. The exception text includes the
                // formatted size of the restore limit.
                if (Runner.IsQuotaExceeded && EnvironmentInfo.IsRestoreQuotaEnabled)
                    throw new Exception(string.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.FormatSize(Limits.RestoreLimit)));
            }
            finally 
            {
                // Runs on success, on throw and on the early return after the PostgreSQL retry.
                if (Runner != null)
                    Runner.Dispose();
                ErrorReporter.UnloadHistory();
            }
        }
    }

    /// <summary>
    /// Called with the snapshot info as rootPrefix. For original-location restores, that many
    /// characters are cut from the file's local path. Otherwise leading backslashes are trimmed,
    /// the target prefix length is removed, and the remainder is joined to the plan destination.
    /// For example, \VM1\Disk\a.vmdk with prefix VM1 becomes Disk\a.vmdk under the destination.
    /// Substring throws ArgumentOutOfRangeException if a prefix is longer than the path.
    /// </summary>
    private Tuple<VimVmFile, string> GetRestoreLocation(VimVmFile vmFile, string rootPrefix, string targetRootPreffix)
    {
        string remoteLocation;
        if (this.RestorePlan.RestoreToOriginalLocation)
        {
            remoteLocation = vmFile.SourceFile.LocalPath.Substring(rootPrefix.Length);
        }
        else
        {
            var sourceRelativeLocation = vmFile.SourceFile.LocalPath.TrimStart('\\')
                .Substring(targetRootPreffix.Length)
                .TrimStart('\\');
            remoteLocation = String.Format("{0}\\{1}", this.RestorePlan.Destination, sourceRelativeLocation);
        }
        return new Tuple<VimVmFile, string>(vmFile, remoteLocation);
    }

    /// <summary>
    /// The base setup runs first. Then, with dedup enabled, the plan's dedup record is added or
    /// updated with the current status mode and kept for OnRunCompleted.
    /// </summary>
    protected override void InitializeRun()
    {
        base.InitializeRun();
        if (EnvironmentInfo.IsDedupEnabled)
        {
            dedupHistory = RestoreDedupRepositoryMarker.AddOrUpdatePlanInfo(Plan().ID, Status().Mode);
        }
    }

    /// <summary>
    /// Stores the resolved final status and the UTC completion time in the dedup record. The error
    /// returned alongside the status is discarded.
    /// </summary>
    protected override void OnRunCompleted()
    {
        if (EnvironmentInfo.IsDedupEnabled)
        {
            BaseError lastrunerror;
            dedupHistory.LastRunResult = ResolveFinalStatus(false, out lastrunerror);
            dedupHistory.LastUpdateDateUtc = DateTime.UtcNow;
            RestoreDedupRepositoryMarker.AddOrUpdatePlanInfo(dedupHistory);
        }
    }

    /// <summary>
    /// Returns the cached destination when GetDestination has already run. Otherwise it looks up
    /// the snapshot at the plan's point in time, throws if there is none, and computes the
    /// destination from it.
    /// </summary>
    private string GetDestinationDatabasePath()
    {
        if (String.IsNullOrEmpty(alternativeDestination))
        {
            var sh = PostgreSqlBackupLocator.Create(Transfer.AccountConnection, Transfer.AccountPath);
            var snapshot = sh.GetPostgreSQLSnapshot(RestorePlan.PointInTime);

            if (snapshot == null)
                throw new Exception(Resources.strErrorFilesNotFoundForRestore);

            return GetDestination(snapshot);
        }
        return alternativeDestination;
    }

    /// <summary>
    /// Computed only on the first call and then cached. The destination is split on the directory
    /// separator. If the last segment parses as a Version it is replaced: C:\pg\9.6 becomes
    /// C:\pg\9.3 with the default version. If the last segment does not parse but the one before it
    /// does, that earlier segment is replaced: C:\9.6\data becomes C:\9.3\data. If neither parses,
    /// the version is appended: C:\pgdata becomes C:\pgdata\9.3. Version.TryParse needs at least
    /// major.minor, so a segment such as 12 does not count as a version.
    /// </summary>
    private string GetDestination(PostgreSqlBackupSet snapshot)
    {
        if (String.IsNullOrEmpty(alternativeDestination))
        {
            alternativeDestination = this.RestorePlan.Destination;

            // The database name is written only on the first computation, because later calls
            // return the cached path before reaching this line.
            if (dedupHistory != null)
                dedupHistory.DedupDatabaseName = snapshot.Name;
        
            // Snapshots that carry no version fall back to 9.3.
            var version = snapshot.Version ?? new Version(9, 3);

            var parts = alternativeDestination.Split(Path.DirectorySeparatorChar);

            Version pgMajorVersion;
            
            if (!Version.TryParse(parts[parts.Length - 1], out pgMajorVersion))
            {
                if (parts.Length > 1 && !Version.TryParse(parts[parts.Length - 2], out pgMajorVersion))
                {
                    parts[parts.Length - 1] = Path.Combine(parts[parts.Length - 1], version.ToString());
                }
                else
                {
                    parts[parts.Length - 2] = version.ToString();
                }
            }
            else
            {
                parts[parts.Length - 1] = version.ToString();
            }

            alternativeDestination = String.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }
        return alternativeDestination;
    }

    /// <summary>
    /// The only overload that stamps the current local time and sets SyncRequired, so every
    /// missing-history case that uses it asks the Runner for a sync.
    /// </summary>
    private void AddError(string sFileName)
    {
        AddError(sFileName, DateTime.Now);
        Runner.SyncRequired = true;
    }

    /// <summary>
    /// Records a "file does not exist on storage" download result with size 0. It goes into the
    /// error list that SaveReport reads later, and the Runner's missing-file flag fails the run.
    /// </summary>
    private void AddError(string sFileName, DateTime dateTime)
    {
        Runner.IsFileToRestoreMissing = true;
        ErrorReporter.AddOperationResult(
            new OperationReport(Transfer.AccountConnection,
            Resources.strErrorFileDoesNotExistOnStorage,
            OperationTypes.Download,
            sFileName,
            0,
            Plan().ID,
            dateTime,
            0));
    }

    /// <summary>
    /// Notifications are always allowed for restores.
    /// </summary>
    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// Returns without sending if the plan, status or connection is missing. Restore counts are
    /// reported through the backup notification fields, with the upload counters standing for
    /// restored files. Both data to back up and data scanned take the scanned size. A failed send
    /// is logged only when the notification was meant for the end user.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {
        if (Plan() == null || Status() == null)
            return;

        if (PlanConnection == null)
            return;

        var backupStatistics = new TorbeRo.Client.SG.MBS.BackupNotificationFiles();
        FillClientNotification(backupStatistics);
        backupStatistics.FilesCopied = Status().TotalUploadedFileCount;
        backupStatistics.FilesFailed = Status().TotalFailedFileCount;
        backupStatistics.FilesScanned = Status().TotalScannedFileCount;
        backupStatistics.FilesToBackup = Status().TotalFileCount;
        backupStatistics.DataCopied = Status().TotalUploadedFileSize;
        backupStatistics.DataToBackup = Status().TotalScannedFileSize;
        backupStatistics.DataScanned = Status().TotalScannedFileSize;
        backupStatistics.DiffDataToBackup = -1L;
        backupStatistics.DetailedReportUrl = detailedReportLink;
        backupStatistics.DaysLeftToDelete = 0;
        backupStatistics.ImportBackupPlanInfo = null;
        if (!TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy.BackupFilesNotification(backupStatistics, CancelToken) && backupStatistics.SendNotificationToEndUser)
        {
            Logger.Error(Resources.strNotificationToHostingProviderFailed);
        }
    }

    /// <summary>
    /// Maps each restore plan type to a notification object type. Any type not listed is logged and
    /// reported as File.
    /// </summary>
    protected override TorbeRo.Client.SG.MBS.BackupObjectTypes GetBackupObjectType()
    {
        switch (this.RestorePlan.RestorePlanType)
        {
            case RestorePlanType.Files:
            case RestorePlanType.Esx:
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.File;
            case RestorePlanType.WindowsImage:
            case RestorePlanType.WindowsImageSoftware:
            case RestorePlanType.WindowsHyperV:
            case RestorePlanType.Dedup:
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.VirtualMachine;
            case RestorePlanType.DiskImage:
            case RestorePlanType.LinuxLvm:
            case RestorePlanType.PostgreSQL:
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.Disk;
            case RestorePlanType.VM:
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.HyperV;
            case RestorePlanType.SqlServer:
            case RestorePlanType.SystemState:
            case RestorePlanType.Exchange:
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.SqlServer;
            default:
                Logger.Error("GetMbsBackupObjectType: unknown restore plan type {0}", this.RestorePlan.RestorePlanType);
                return TorbeRo.Client.SG.MBS.BackupObjectTypes.File;
        }
    }

    /// <summary>
    /// Uses the same counters as the common notification, but the object type is always File and no
    /// report link is sent, whatever the plan type.
    /// </summary>
    protected override void SendEmailNotification()
    {
        if (Plan() == null || Status() == null)
            return;

        if (PlanConnection == null)
            return;

        var backupStatistics = new TorbeRo.Backup.Engine.WebService.BackupNotificationFiles();
        FillWebNotification(backupStatistics);
        backupStatistics.FilesCopied = Status().TotalUploadedFileCount;
        backupStatistics.FilesFailed = Status().TotalFailedFileCount;
        backupStatistics.FilesScanned = Status().TotalScannedFileCount;
        backupStatistics.FilesToBackup = Status().TotalFileCount;
        backupStatistics.DataCopied = Status().TotalUploadedFileSize;
        backupStatistics.DataToBackup = Status().TotalScannedFileSize;
        backupStatistics.DataScanned = Status().TotalScannedFileSize;
        backupStatistics.DiffDataToBackup = -1L;
        backupStatistics.DetailedReportUrl = null;
        backupStatistics.DaysLeftToDelete = 0;
        backupStatistics.ImportBackupPlanInfo = null;
        backupStatistics.BackupObjectType = TorbeRo.Backup.Engine.WebService.BackupObjectTypes.File;
        Notification.BackupFilesNotification(backupStatistics);
    }

    /// <summary>
    /// Passes the same status counters as the other notifications, adding TotalDataSize, to the
    /// report built from this run. The remaining arguments are fixed.
    /// </summary>
    protected override void SendSmtpNotification()
    {
        if (Plan() == null || Status() == null)
            return;

        if (PlanConnection == null)
            return;

        var report = BuildReport();
        report.BackupFilesDataNotification(
            Status().TotalUploadedFileCount,
            Status().TotalFailedFileCount,
            Status().TotalScannedFileCount,
            Status().TotalFileCount,
            Status().TotalUploadedFileSize,
            Status().TotalDataSize,
            Status().TotalScannedFileSize,
            -1,
            0,
            -1L,
            false,
            false, String.Empty, String.Empty, String.Empty, String.Empty, String.Empty, null);
    }

    /// <summary>
    /// Builds the plain-text event log entry. User name and email lines appear only when set, and a
    /// pre- or post-run action is listed only if it is present, enabled and executed. A closing
    /// blank line is added only when at least one action was printed.
    /// </summary>
    protected override string GetEventLogMessage()
    {
        var sb = new StringBuilder();

        sb.Append("Product: ");
        sb.Append(EngineSettings.ProductName);
        sb.Append(Environment.NewLine);
        sb.Append("Version: ");
        sb.Append(EngineSettings.GetEngineVersion());
        sb.Append(Environment.NewLine);
        sb.Append("Plan name: ");
        sb.Append(this.Plan().Name);
        sb.Append(Environment.NewLine);
        sb.Append("Plan location: ");
        sb.Append(Plan().GetActualConnection().BackupPath);
        sb.Append(Environment.NewLine);
        sb.Append("Bucket: ");
        sb.Append(Plan().GetActualConnection().Bucket);
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);
        sb.Append("Duration: ");
        sb.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        sb.Append(Environment.NewLine);
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            sb.Append("User Name: ");
            sb.Append(EngineSettings.Instance.NotificationSettings.UserName);
            sb.Append(Environment.NewLine);
        }
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            sb.Append("Email: ");
            sb.Append(EngineSettings.Instance.NotificationSettings.Email);
            sb.Append(Environment.NewLine);
        }


        sb.Append(Environment.NewLine);
        sb.Append("Total Files: ");
        sb.Append(Status().TotalFileCount);
        sb.Append(Environment.NewLine);
        sb.Append("Restored Files: ");
        sb.Append(Status().TotalUploadedFileCount);
        sb.Append(Environment.NewLine);
        sb.Append("Failed Files: ");
        sb.Append(Status().TotalFailedFileCount);
        sb.Append(Environment.NewLine);

        sb.Append(Environment.NewLine);
        sb.Append("Total Size: ");
        sb.Append(Status().TotalDataSize);
        sb.Append(Environment.NewLine);
        sb.Append("Restored Size: ");
        sb.Append(Status().TotalUploadedFileSize);
        sb.Append(Environment.NewLine);

        sb.Append("Errors: ");
        sb.Append(GetBackupStatusText());
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        if (Plan().Actions != null)
        {
            var addEndingNewLine = false;
            if (Plan().Actions.Pre != null && Plan().Actions.Pre.Enabled && Plan().Actions.Pre.Executed)
            {
                sb.AppendFormat("Pre-run action: {0}", 
                    Plan().Actions.Pre.CommandLine);
                sb.Append(Environment.NewLine);

                sb.AppendFormat("Status: {0}",
                    Plan().Actions.Pre.Failed ? Resources.strStatusFailed : Resources.strOK);
                sb.Append(Environment.NewLine);
                addEndingNewLine = true;
            }
            if (Plan().Actions.Post != null && Plan().Actions.Post.Enabled && Plan().Actions.Post.Executed)
            {
                sb.AppendFormat("Post-run action: {0}",
                    Plan().Actions.Post.CommandLine);
                sb.Append(Environment.NewLine);

                sb.AppendFormat("Status: {0}",
                    Plan().Actions.Post.Failed ? Resources.strStatusFailed : Resources.strOK);
                sb.Append(Environment.NewLine);
                addEndingNewLine = true;
            }

            if (addEndingNewLine)
                sb.Append(Environment.NewLine);
        }

        return sb.ToString();
    }

    /// <summary>
    /// The link is created before the base finish runs, so detailedReportLink already holds its
    /// value when base.OnBeforeFinish is called.
    /// </summary>
    protected override void OnBeforeFinish()
    {
       CreateDetailedReportLink();
       base.OnBeforeFinish();
    }

    /// <summary>
    /// The link is reset first so an earlier value is never reused. Outside MBSMode it stays empty.
    /// </summary>
    protected void CreateDetailedReportLink()
    {
        detailedReportLink = string.Empty;
        if (EnvironmentInfo.MBSMode)
        {
            var sendJsonLog = string.Empty;
            try
            {
                // The report is written to a temporary file and uploaded through a BackupSession.
                // The AllPartsUploaded handler captures the writer, and the link is built from it
                // only if that event fired.
                sendJsonLog = Path.GetTempFileName();

                SaveReport(sendJsonLog);
                var settings = new BackupFileSettings { IsSimple = false };
                Transfer.AccountConnection.SetBackupOptions(false, settings);

                BackupFileWriter notification = null;

                var engine = new BackupEngine(settings, Transfer, Plan().ID, CancelToken);

                using (BackupFileUploader uploader = new BackupSession(settings, Transfer, engine, Plan().ID, true, CancelToken, null, null))
                {
                    uploader.AllPartsUploaded += (s, e) => { notification = (BackupFileWriter)e.Params; };

                    uploader.Add(sendJsonLog, Plan().ID);
                }

                // A template request is run for the uploaded writer before its status is checked.
                // The link is set only when the upload finished: a public signed URL where the
                // connection supports one, otherwise the base URL resource plus the cloud folder.
                if (notification != null)
                {
                    using (var templateRequester = new PlanLogNotificationTemplateRequest(Guid.Empty, Transfer.AccountInfo, new PlanStatus(), false))
                    {
                        templateRequester.SetCancelToken(CancelToken);
                        templateRequester.AddItem(notification);
                        templateRequester.Prepare();
                        templateRequester.Run();
                    }

                    if (notification.UploadStatus == OperationStatus.Finished)
                    {
                        if (PlanConnection.IsSupportSignedUrl)
                        {                            
                            detailedReportLink = notification.SignedUrlPublic;                       
                        }
                        else
                        {
                            CloudPath result = PlanConnection.GetCloudPath(new CloudPathRequest(notification.RemoteFileName, notification.CloudLocation, false, false, string.Empty, string.Empty, UploadOptions.Virtual, null));

                            detailedReportLink = Resources.MBSUrl + result.CloudFolder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("SendJsonReport failed", ex);
            }
            finally
            {
                // The temporary report file is removed whether or not the upload succeeded.
                if (DiskFileManager.FileExists(sendJsonLog))
                     DiskFileManager.DeleteFile(sendJsonLog);
            }
        }
    }

    /// <summary>
    /// Writes the download report as JSON. Results without an error message count as copied only
    /// when they are downloads, and any result with an error message counts as failed.
    /// </summary>
    private void SaveReport(string fileName)
    {
        // The start date and duration are measured from the last notification time to now. Only
        // results since that time are read, so earlier runs' results stay out of the report.
        Logger.Info("Saving JSON report for download details.");

        var reportDownload = new BaseBackupTask.ReportDownloadJson
        {
            PlanName = Plan().Name,
            BuildVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
            ComputerName = Environment.MachineName,
            DateStart = SizeFormatter.GetDateTimeAsInt(GetLastNotificationTime()),
            Duration = SizeFormatter.GetTimeSpanAsInt(DateTime.Now.Subtract(GetLastNotificationTime())),
            Error = Status().Error == null ? string.Empty : Status().Error.ToString(),
            Result = Status().Mode.ToString(),
            DataCopied = Status().TotalUploadedFileSize,
            DataToRestore = Status().TotalDataSize,
            FilesCopied = new List<BaseBackupTask.ReportInfoJson>(),
            FilesFailed = new List<BaseBackupTask.ReportInfoErrorJson>()
        };

        // Successful results that are not downloads are left out of both lists. Any result with an
        // error message, whatever its operation type, is reported as failed.
        var results = ErrorReporter.GetBackedUpFileData(Plan().ID, OperationTypes.All, false, true, false, GetLastNotificationTime(), null);

        var accountInfo = Transfer.AccountConnection.DisplayName;
        reportDownload.AccountName = accountInfo;

        foreach (var result in results)
        {
            if (result.OperationType == OperationTypes.Download && string.IsNullOrEmpty(result.ErrorMessage))
            {
                reportDownload.FilesCopied.Add(new BaseBackupTask.ReportInfoJson()
                {
                    FileName = result.FileName,
                    Size = result.FileSize
                });
            }
            else if (!String.IsNullOrEmpty(result.ErrorMessage))
            {
                reportDownload.FilesFailed.Add(new BaseBackupTask.ReportInfoErrorJson()
                {
                    FileName = result.FileName,
                    Size = result.FileSize,
                    Error = result.ErrorMessage
                });
            }
        }

        Logger.Trace("JSON report saved.");

        var jsonResult = JsonSerializer<BaseBackupTask.ReportDownloadJson>.GetString(reportDownload, true);
        // WriteAllText replaces the contents of the temporary file that CreateDetailedReportLink
        // created.
        System.IO.File.WriteAllText(fileName, jsonResult);
    }
}
