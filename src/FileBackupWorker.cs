/*
 * Runs one backup plan, either as a single archive preparation or as a repeating instant-backup
 * loop over watched paths. For archive plans, PrepareGfsBackup chooses a full or an incremental
 * run from the remote archive, the repository head and the stream settings, then opens a local
 * dedup cache and configures UploadManager. Other plans fall back to the base implementation.
 * CreateScanner builds the file index and the BackupSession that the loop and the marking helpers
 * read. RunRealTimeLoop needs StartRealTimeWatch to have set fileScanner, and the helpers need
 * CreateScanner to have set session and fileIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Threading;

using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Options;
using TorbeRo.Base;
using TorbeRo.Base.Helpers;
using TorbeRo.Base.Logging;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Options;

class FileBackupWorker : BaseBackupTask
{
    /// <summary>
    /// Created by CreateScanner. HasChanges, GetLastBackupTime and UpdateLastBackupTime all
    /// dereference it, so CreateScanner must run before them.
    /// </summary>
    private BackupSession session;
    /// <summary>
    /// Assigned only for archive plans when ArchiveFormat is 3 or higher, and stays null otherwise.
    /// CleanupAfterScan checks it for null before closing it.
    /// </summary>
    private SqliteCache dedupCache;
    /// <summary>
    /// Set by StartRealTimeWatch. While it is null, RunRealTimeLoop returns at once without
    /// scanning.
    /// </summary>
    private FileScanner fileScanner;
    /// <summary>
    /// Backing field for StoreProvider. PrepareGfsBackup reads this field directly instead of going
    /// through the property.
    /// </summary>
    private BackupStoreProvider storeProvider = null;
    /// <summary>
    /// Either an archive index or a plan index, chosen in CreateScanner. The loop and the marking
    /// helpers query and update it.
    /// </summary>
    private FileIndex fileIndex = null;

    public FileBackupWorker(TorbeRo.Backup.Engine.Plan.Plan plan)
        : base(plan)
    {
    }

    private TorbeRo.Backup.Engine.Plan.Plan BackupPlan
    {
        get { return Plan; }
    }

    protected override void StartRealTimeWatch()
    {
        Logger.Info(Resources.strObtainingScheduledTasks);
        fileScanner = new FileScanner(BackupPlan);
        fileScanner.create();
    }

    /// <summary>
    /// Lazily created on first access with the Transfer current at that moment, and reused on every
    /// later access.
    /// </summary>
    private BackupStoreProvider StoreProvider
    {
        get { return storeProvider ?? (storeProvider = new BackupStoreProvider(Transfer)); }
    }

    protected virtual ArchiveInfo GetBunchInfo()
    {
        // Looks the archive up by the plan's bunch name. A null result is treated by
        // PrepareGfsBackup as having no archive at all.
        return StoreProvider.FindArchive(((BaseBackupPlan)BackupPlan).GetBunchName());
    }

    protected override BackupFileUploader CreateScanner()
    {
        // Archive plans index the stored archive through the store provider. Other plans index the
        // cloud backup store under the plan ID.
        if (BackupPlan.IsArchive)
        {
            fileIndex = new ArchiveFileIndex(BackupPlan, StoreProvider, ((BaseBackupPlan)BackupPlan).GetBunchName(), IsGfsJobSelected, CancelToken);
        }
        else
        {
            fileIndex = CreateFileIndex(BackupPlan, ((CloudBackupEngine)this).GetBackupStore(), Plan.ID, CancelToken);
        }

        // The session wraps the index just created, so both fields describe the same plan state
        // for the rest of the run.
        session = BackupSession.Create(BackupPlan, Transfer, fileIndex, Plan.ID, IsGfsJobSelected, CancelToken, GetImportStatus(BackupPlan), Status(), null);

        // NTFS permissions are kept only for plans that are neither simple nor archive, even when
        // the plan asks for them.
        session.SetBackupNtfsPermissions(BackupPlan.BackupNTFSPermissions && !BackupPlan.IsSimple && !BackupPlan.IsArchive);
        // Both flags must be set. For example, SaveDeletedDataInCloud true with
        // SaveDeletedDataAllowed false gives false.
        session.SetSaveDeletedDataInCloud(BackupPlan.SaveDeletedDataInCloud && BackupPlan.SaveDeletedDataAllowed);
        session.SetSaveDeletedDataAllowed(BackupPlan.SaveDeletedDataAllowed);
        return session;
    }

    protected override void PrepareGfsBackup(IBackupFileSettings settings)
    {
        if (BackupPlan.IsArchive)
        {
            var repo = GetBunchInfo();
            // With no archive, or an empty one, there is nothing to build an increment on, so a
            // full run is forced.
            if (repo == null || repo.AsList().Count == 0)
            {
                IsGfsJobSelected = true;
            }
            else if (!IsGfsJobSelected && BackupPlan.ReBackupModifiedSinceUTC != DateTime.MinValue
                && repo.AsList().Last().GetModificationDate() < BackupPlan.ReBackupModifiedSinceUTC)
            {
                // Reached when a re-backup cutoff is set and the newest archive entry predates it.
                // For example, a last entry modified before a cutoff set later forces a full run.
                Logger.Info(Resources.strBackupModificationDateNewerThanLast, BackupPlan.ReBackupModifiedSinceUTC);
                IsGfsJobSelected = true;
            }
            // Both version counters stay 0 unless a repository head is found below.
            var startTime = DateTime.UtcNow;
            var rollingBackupVersion = 0;
            int prevFullBackupFileVersion = 0;

            // Every ':' in the bunch name becomes '$' so that the name can be used in a local file
            // name.
            var name = BackupPathHelper.Combine(EngineSettings.GetCommonTOCDirectory(), String.Format(Resources.TOCFormat,
                ((BaseBackupPlan)BackupPlan).GetBunchName().Replace(':', '$'), History.TocFileNameWithoutExtention));

            var fileStream = new FileBackupStream(new AdtbBackupStreamFormat(), name);

            string dedupePath = null;

            // The dedup repository logic applies only from ArchiveFormat 3. Below that, dedupCache
            // stays null and is passed to UploadManager as null.
            if (EngineSettings.Instance.ArchiveFormat >= 3)
            {
                var repoName = CloudPathResolver.GetBunchName(((BaseBackupPlan)BackupPlan).GetBunchName());
                var clearRepository = false;
                // storeProvider is used directly here, so StoreProvider must already have created
                // it, which CreateScanner does in archive mode.
                var repoHead = storeProvider.GetRepository().FindHead(History.TocFileNameWithoutExtention, repoName);
                if (repoHead != null)
                {
                    // A head whose Backup flag is false makes an incremental run clear the TOC
                    // stream first.
                    clearRepository = !repoHead.Backup;
                    // The next full-backup file version follows the head's. For example, a head at
                    // 4 gives 5.
                    prevFullBackupFileVersion = repoHead.FullBackupFileVersion + 1;
                    // If encryption has been changed - create new repository
                    var compression = settings.UseCompression ? CompressionAlgorithm.Lz4 : CompressionAlgorithm.None;
                    // The checksum combines compression, encryption settings and block size. If it
                    // differs from the head's stored checksums, or the head stored none, an
                    // incremental run is switched to full.
                    var currentChecksum = StreamChecksum.Calculate(compression, settings.GetEncryptionSettings(), AdvancedOptions.Instance.ArchiveBlockSize, true);
                    if ((repoHead.StreamChecksums == null || !currentChecksum.SequenceEqual(repoHead.StreamChecksums)) && !IsGfsJobSelected)
                    {
                        Logger.Warning(Resources.strDedupeAndEncryptionSettingsChanged);
                        IsGfsJobSelected = true;
                    }
                }
                else
                {
                    // A missing repository head forces a full run, because no previous state can
                    // be matched.
                    Logger.Warning(Resources.strDedupeDatabaseMissingFormat, repoName);
                    IsGfsJobSelected = true;
                }

                if (!IsGfsJobSelected)
                {
                    // Clearing applies only to incremental runs. A full run starts a new TOC
                    // anyway.
                    if (clearRepository)
                    {
                        try
                        {
                            fileStream.Clear(CancelToken);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            Logger.Warning(Resources.strCouldntClearDedupFormat, fileStream.Name);
                            IsGfsJobSelected = true;
                            // After a failed clear, the run becomes full and the TOC is
                            // reinitialised, so the full run does not start on the partly cleared
                            // stream.
                            fileStream.initializeTOC(new AdtbBackupStreamFormat());
                        }
                    }
                }

                // The dedup database path uses the same '$'-for-':' bunch name and the TOC name,
                // so each bunch has its own database.
                dedupePath = BackupPathHelper.Combine(EngineSettings.GetDedupDatabaseDirectory(), String.Format(
                    Resources.strDedupDatabaseFormat, ((BaseBackupPlan)BackupPlan).GetBunchName().Replace(':', '$'),
                    History.TocFileNameWithoutExtention));

                dedupCache = new SqliteCache(dedupePath);

                if (IsGfsJobSelected)
                {
                    Logger.Debug(Resources.strCleanTOC);
                    Logger.Info(Resources.strDedupDatabasePathFormat, dedupCache.GetPath());
                    // A full run always starts from a freshly created dedup database.
                    dedupCache.CreateDatabase();
                }
                else
                {
                    Logger.Debug(Resources.strLoadTOC);
                    // An incremental run reuses the existing database. If it is empty, the
                    // database is recreated, but IsGfsJobSelected stays false, so the run remains
                    // incremental.
                    var hasData = dedupCache.HasData();

                    if (!hasData)
                    {
                        Logger.Warning(Resources.strDedupLoadFailedFormat, dedupCache.GetPath());
                        dedupCache.CreateDatabase();
                    }
                }
            }

            string newBunchName;

            // The full or incremental choice made above decides which bunch-name form the new
            // archive gets.
            if (IsGfsJobSelected)
            {
                newBunchName = CloudPathResolver.GetArchiveBunchNameFull(((BaseBackupPlan)BackupPlan).GetBunchName());
            }
            else
            {
                newBunchName = CloudPathResolver.GetArchiveBunchName(((BaseBackupPlan)BackupPlan).GetBunchName());
            }

            // The bunch is stamped with the start time taken earlier. Its cloud path gives the
            // destination folder used by UploadManager.Setup.
            var bunch = new TocBunch(newBunchName, startTime, false, false, string.Empty,
                string.Empty, UploadOptions.None, null);

            var tocpath = PlanConnection.GetCloudPath(bunch);
            var cloudDestPath = PlanConnection.GetCloudDestinationFolder(tocpath.Path);

            // Hands UploadManager the dedup cache (null below format 3), the local TOC stream and
            // the version counters computed above.
            UploadManager.Setup(PlanConnection, BackupPlan, cloudDestPath, newBunchName, bunch.CloudFileName, prevFullBackupFileVersion, rollingBackupVersion, -1, dedupCache, fileStream, null);
        }
        else
        {
            base.PrepareGfsBackup(settings);
        }
    }

    protected override void OnScanCompleted()
    {
        // Cleanup runs only for archive or GFS plans. For archive plans this pairs with the
        // UploadManager.Setup call in PrepareGfsBackup.
        if (BackupPlan.IsArchive || ((BaseBackupPlan)BackupPlan).IsGFS)
        {
            UploadManager.Cleanup();
        }
    }

    public override void CleanupAfterScan()
    {
        if (dedupCache != null)
        {
            dedupCache.CloseConnection();
        }
    }

    public bool HasChanges
    {
        get { return session.IsChanged(); }
    }

    public DateTime GetLastBackupTime()
    {
        return session.BackupTime;
    }

    public void UpdateLastBackupTime()
    {
        // Stored in UTC. GetLastBackupTime then supplies it as the cutoff for MarkPath and
        // DeleteAllPreviousVersions during the same pass.
        session.BackupTime = DateTime.Now.ToUniversalTime();
    }

    protected override void RunRealTimeLoop()
    {
        if (fileScanner == null) return;
        // The sleep preventer is released once before the endless loop. A failed dispose is only
        // logged, and the field is nulled either way.
        if (SleepPreventer != null)
        {
            try
            {
                SleepPreventer.Dispose();
            }
            catch
            {
                Logger.Error(Resources.strCannotDisposeReader);
            }
            finally
            {
                SleepPreventer = null;
            }
        }

        Status().UpdateTotalCounters();
        ((CopyStatus)Status()).Save();

        // Each outer iteration is one instant-backup pass. The loop leaves only through the
        // interruption check.
        while (true)
        {
            while (InterruptedReason == EngineInterruptedReason.None)
            {
                // Waits until the last run time plus InstantBackupInterval has passed. For
                // example, a last run at 10:00:00 with a 5-minute interval, checked at 10:03:30,
                // gives restTime 90 and the "0:01:30" minutes message. A restTime of 45 gives the
                // seconds message instead.
                if (DateTime.Now < UploadManager.GetLastRunTime() + EngineSettings.Instance.InstantBackupInterval)
                {
                    var restTime = (int)Math.Floor((UploadManager.GetLastRunTime() + EngineSettings.Instance.InstantBackupInterval - DateTime.Now).TotalSeconds);
                    // Under one second left, Floor gives 0, so no status is saved, but the loop
                    // still sleeps and checks again.
                    if (restTime > 0)
                    {
                        var ts = TimeSpan.FromSeconds(restTime);
                        ((CopyStatus)Status()).Description = restTime > 60
                            ? string.Format(Resources.strInstantBackupStartsInMinutes, ts.ToString(@"h\:mm\:ss"))
                            : string.Format(Resources.strInstantBackupStartsInSec, restTime);
                        ((CopyStatus)Status()).Save(ExecutionStatus.Waiting);
                    }
                    Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            // An interruption during the wait ends the whole method, not just this pass.
            if (InterruptedReason != EngineInterruptedReason.None) return;
            ((CopyStatus)Status()).Description = string.Empty;

            ((AccountContext)Transfer).CreateFolders();

            // The request queue is started and UploadManager reset before any path is classified.
            // UpdateLastBackupTime then fixes the cutoff time for this pass.
            RequestQueue.Start();

            UploadManager.Reset();

            UpdateLastBackupTime();

            // Maps each watched path to a flag. A true flag cancels containsPathWithStuff for that
            // path.
            var paths = fileScanner.GetPaths();

            // lastFolder names the folder whose subtree is currently skipped. It starts as the
            // checksum prefix rather than a real folder.
            var lastFolder = Consts.CheckSumFilePathPrefix;

            bool skipFolder = false;

            List<string> sortedPaths = paths.Keys.OrderBy(p => p.Replace(Path.DirectorySeparatorChar, '\0'), StringComparer.Ordinal).ToList();

            // Paths are visited in ordinal-sorted order with the separator sorting first, so every
            // folder is followed directly by the paths beneath it (before a sibling such as
            // "C:\a.txt" or "C:\a-b"); the "lastFolder" prefix test below depends on this ordering
            // to skip whole subtrees.
            for (int i = 0; i < sortedPaths.Count; i++)
            {
                var path = sortedPaths[i];

                // True when the next sorted path lies directly beneath this one. For example,
                // "C:\a" followed by "C:\a\b.txt" gives true.
                var containsPathWithStuff = i < sortedPaths.Count - 1 && sortedPaths[i + 1].StartsWith(path)
                    && sortedPaths[i + 1][path.Length] == Path.DirectorySeparatorChar;
                // Skips every path under lastFolder and logs the skip only once per subtree.
                // skipFolder resets at the first path outside it.
                if (!string.IsNullOrEmpty(lastFolder) && path.StartsWith(lastFolder) && path[lastFolder.Length] == Path.DirectorySeparatorChar)
                {
                    if (!skipFolder)
                    {
                        Logger.Info(Resources.strSkipFolderFormat, lastFolder);
                        skipFolder = true;
                    }
                    continue;
                }
                skipFolder = false;

                // Reset on every path that is not skipped. Only the branches below that assign
                // lastFolder start a new skip.
                lastFolder = Consts.CheckSumFilePathPrefix;

                bool isPath = false;
                bool isCheckSum = false;
                bool isFile = false;
                bool isFolder = false;
                bool isDate = false;
                bool isDateFolder = false;
                bool isTimeStamp = false;
                bool isCopiedItem = false;
                bool isEmptyFolder = false;

                // Is checksum
                FileChecksumState md5path = fileIndex.FindChecksumState(path);
                // A checksum state counts as timestamped when its date is not DateTime.MaxValue.
                // It counts as copied when a path state also exists at path plus TimestampPath.
                if (md5path != null)
                {
                    isCheckSum = true;
                    var md5TimeStampPath = md5path.GetState() as TimestampState;
                    if (md5TimeStampPath != null && md5TimeStampPath.Date != DateTime.MaxValue)
                    {
                        isTimeStamp = true;
                        FilePathState timeStampState = fileIndex.FindPathState(path + Consts.TimestampPath);
                        if (timeStampState != null)
                        {
                            isCopiedItem = true;
                        }
                    }
                }

                // Is path
                FilePathState foundPath = fileIndex.FindPathState(path);
                // isDate means the path state carries a real date, that is, one other than
                // DateTime.MaxValue.
                if (foundPath != null)
                {
                    isPath = true;
                    if (foundPath.GetDate() != DateTime.MaxValue)
                    {
                        isDate = true;
                    }
                    if (foundPath.IsDateFolder())
                    {
                        isDateFolder = true;
                    }
                }

                // Is file
                if (DiskFileManager.FileExists(path))
                {
                    // Files are tested first. A path seen as a file is never also treated as a
                    // folder, so isFile and isFolder never both hold.
                    isFile = true;
                }
                else if (ArchiveStore.DirectoryExists(path)) // Is folder
                {
                    isFolder = true;
                    var di = new DirectoryInfo(path);
                    // A folder is empty when it has neither files nor subfolders.
                    isEmptyFolder = di.GetFileSystemInfos().Length == 0;
                }

                // A true flag for this path cancels the child check, so checksum-bearing folders
                // are handled below as if they had no listed children.
                containsPathWithStuff &= !paths[path];

                // With isFile and isFolder exclusive, the branches cover eleven of the twelve
                // possible cases. Only a path with no index state that is also absent from disk
                // reaches the final warning.
                if (isPath && isCheckSum && !isFile && !isFolder)
                {
                    // Indexed but gone from disk: both states are marked, and lastFolder is set so
                    // that the path's listed children are skipped.
                    markChecksum(md5path, isTimeStamp, isCopiedItem, WhatToDo.Mark);

                    lastFolder = path;
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Mark);
                }
                else if (isPath && !isCheckSum && !isFile && !isFolder)
                {
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Mark);
                }
                else if (!isPath && isCheckSum && !isFile && !isFolder)
                {
                    markChecksum(md5path, isTimeStamp, isCopiedItem, WhatToDo.Mark);
                    lastFolder = path;
                }
                else if (!isPath && !isCheckSum && isFile && !isFolder)
                {
                    // A file on disk with no index state is new and is queued for upload.
                    addFile(path);
                }
                else if (isPath && !isCheckSum && isFile && !isFolder)
                {
                    // A file with a path state is unmarked and queued again.
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Unmark);
                    addFile(path);
                }
                else if (!isPath && isCheckSum && isFile && !isFolder)
                {
                    // A file with only a checksum state: the checksum is marked, its children are
                    // skipped, and the file is queued.
                    markChecksum(md5path, isTimeStamp, isCopiedItem, WhatToDo.Mark);
                    lastFolder = path;
                    addFile(path);
                }
                else if (isPath && isCheckSum && isFile && !isFolder)
                {
                    markChecksum(md5path, isTimeStamp, isCopiedItem, WhatToDo.Mark);
                    lastFolder = path;
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Unmark);
                    addFile(path);
                }
                else if (!isPath && !isCheckSum && !isFile && isFolder)
                {
                    // A folder unknown to the index is recorded through markIfEmpty. A non-empty
                    // one also has its listed children skipped.
                    markIfEmpty(isEmptyFolder, path);

                    if (!isEmptyFolder)
                    {
                        lastFolder = path;
                    }
                }
                else if (!isPath && isCheckSum && !isFile && isFolder)
                {
                    // A folder with a checksum state is recorded only when no listed child follows
                    // it directly.
                    if (!containsPathWithStuff)
                    {
                        markIfEmpty(isEmptyFolder, path);

                        if (!isEmptyFolder)
                        {
                            lastFolder = path;
                        }
                    }
                }
                else if (isPath && !isCheckSum && !isFile && isFolder)
                {
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Mark);
                    markIfEmpty(isEmptyFolder, path);

                    if (!isEmptyFolder)
                    {
                        lastFolder = path;
                    }
                }
                else if (isPath && isCheckSum && !isFile && isFolder)
                {
                    markPath(foundPath, isDate, isDateFolder, path, WhatToDo.Mark);
                    if (!containsPathWithStuff)
                    {
                        markIfEmpty(isEmptyFolder, path);

                        if (!isEmptyFolder)
                        {
                            lastFolder = path;
                        }
                    }
                }
                else
                {
                    Logger.Warning(Resources.strPathAndCheckSumStateMissed, path);
                }
            }

            // Both collections are emptied after each pass. The next pass gets fresh paths from
            // GetPaths.
            paths.Clear();
            sortedPaths.Clear();

            // Queued requests are added to the session before UploadManager flushes and completes
            // the pass.
            session.AddQueuedRequests();
            UploadManager.Flush();
            UploadManager.Complete();

            // Usage is reported only when reporting is enabled and this pass uploaded more than
            // zero bytes.
            if (EnvironmentInfo.IsReportingEnabled()
                && ((CopyStatus)Status()).UploadedFileSize > 0)
            {
                ReportUsage();
            }

            // Old versions are pruned only when the scanner reports the backup as complete.
            if (fileScanner.BackupIsComplete)
            {
                DeleteOldVersions();
            }

            Status().UpdateTotalCounters();
            // When a notification is due, statistics and notifications are sent, counters are
            // cleared, and StartTime restarts the reporting window.
            if (IsInstantNotificationDue())
            {
                LogFinalStatistics();
                SendFinalNotifications();
                Status().ClearTotalCounters();
                StartTime = DateTime.UtcNow;
            }
        }
    }

    private void addFile(string path)
    {
        // The session maps the source path to its backup destination. The request is added to
        // RequestQueue with a true flag.
        string dest = session.GetDestination(path);
        PathMapping tmp = new PathMapping(path, dest);
        IFileRequest newFi = new FileRequest(dest, tmp, CancelToken);
        RequestQueue.Add(newFi, true);
    }

    private void markIfEmpty(bool isEmptyFolder, string path)
    {
        // With && binding tighter than ||, non-empty folders are always added, and empty ones only
        // when the session allows empty folders.
        if (isEmptyFolder && session.AllowsEmptyFolders() || !isEmptyFolder)
        {
            PathMapping tmp = new PathMapping(path, path);
            IFileUploadItem newFi = new FileUploadItem(path, tmp, CancelToken);
            session.AddPathOrState(newFi, true);
        }
    }

    /// <summary>
    /// With Mark, a dated path is left alone when it is a date folder, and marked deleted by name
    /// only when HasChanges holds. An undated path is marked deleted when it is not a date folder
    /// and HasChanges holds, otherwise MarkPath(true) runs. With Unmark, an undated path that is
    /// not a date folder is left alone. The other Unmark cases re-add date folders through AddRange
    /// before MarkPath(false).
    /// </summary>
    private void markPath(FilePathState pathState, bool isDate, bool isDateFolder, string path, WhatToDo dateAction)
    {
        if (dateAction == WhatToDo.Mark)
        {
            if (isDate)
            {
                if (isDateFolder)
                {
                    return;
                }
                else if (HasChanges)
                {
                    session.MarkAsDeletedForFileName(path);
                    return;
                }
            }
            else
            {
                if (isDateFolder)
                {
                    fileIndex.MarkPath(pathState, GetLastBackupTime(), true);
                    return;
                }
                else if (HasChanges)
                {
                    session.MarkAsDeletedForFileName(path);
                    return;
                }
                else
                {
                    fileIndex.MarkPath(pathState, GetLastBackupTime(), true);
                    return;
                }
            }
        }
        else
        {
            if (!isDate)
            {
                if (isDateFolder)
                {
                    fileIndex.AddRange(new List<FilePathState> { pathState }, 0);
                    fileIndex.MarkPath(pathState, GetLastBackupTime(), false);
                    return;
                }
            }
            else
            {
                if (isDateFolder)
                {
                    fileIndex.AddRange(new List<FilePathState> { pathState }, 0);
                }
                fileIndex.MarkPath(pathState, GetLastBackupTime(), false);
            }
        }
    }

    /// <summary>
    /// Callers pass isTimeStamp as isDate and isCopiedItem as isDateFolder. With Mark, a
    /// timestamped copied entry is left alone. A timestamped uncopied entry is marked deleted only
    /// when HasChanges holds. An untimestamped entry is marked deleted when it is uncopied and
    /// HasChanges holds, otherwise previous versions up to the last backup time are deleted.
    /// </summary>
    private void markChecksum(FileChecksumState pathState, bool isDate, bool isDateFolder, WhatToDo dateAction)
    {
        if (dateAction == WhatToDo.Mark)
        {
            if (isDate)
            {
                if (isDateFolder)
                {
                    return;
                }
                else if (HasChanges)
                {
                    session.MarkAsDeleted(pathState);
                    return;
                }
            }
            else
            {
                if (isDateFolder)
                {
                    fileIndex.DeleteAllPreviousVersions(pathState, GetLastBackupTime());
                    return;
                }
                else if (HasChanges)
                {
                    session.MarkAsDeleted(pathState);
                    return;
                }
                else
                {
                    fileIndex.DeleteAllPreviousVersions(pathState, GetLastBackupTime());
                    return;
                }
            }
        }
        else
        {
            // With Unmark, a dated entry has its previous versions deleted with DateTime.MaxValue
            // as the cutoff.
            if (!isDate)
            {
                if (isDateFolder)
                {
                    if (HasChanges)
                    {
                        fileIndex.RemoveMark(pathState, 0);
                        return;
                    }
                }
            }
            else
            {
                if (isDateFolder)
                {
                    fileIndex.RemoveMark(pathState, 0);
                    return;
                }
                else
                {
                    fileIndex.DeleteAllPreviousVersions(pathState, DateTime.MaxValue);
                }
            }
        }
    }

    [Obfuscation]
    private enum WhatToDo
    {
        /// <summary>
        /// Mark handles index entries whose file or folder is gone or skipped. Unmark handles path
        /// states of files that are being queued again.
        /// </summary>
        Unmark, Mark
    }
}
