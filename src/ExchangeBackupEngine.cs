/*
 * Backs up Exchange databases and their transaction logs from a VSS snapshot, uploads one XML
 * metadata file per database, and reports the results. RunBackupWork checks Exchange support and
 * any pending import, then DoActualBackup builds one ExchangeBackupData per planned database. It
 * registers VSS filters for all log folders and components and queues each database's data file
 * and log files through the shared FileSearch session. A file-processed handler appends each
 * queued writer to whichever list the local currentOperations points at, which is how writers get
 * attached to a database or storage group. After the upload scope flushes, SaveMetaData queues the
 * metadata files, history is updated, and OnTransactionCompleted tells VSS per database whether
 * its backup succeeded. OnBeforeFinish turns the per-database Success flags into the counters that
 * the summary log, event log text and three notification paths read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.BackupBrowser.Exchange;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.Exchange;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Base;

using ActionCommandResult = TorbeRo.Client.SG.MBS.ActionCommandResult;
using BackupNotificationExchangeServer = TorbeRo.Client.SG.MBS.BackupNotificationExchangeServer;
using BackupObjectTypes = TorbeRo.Client.SG.MBS.BackupObjectTypes;
using ExchangeDatabaseBackupInfo = TorbeRo.Client.SG.MBS.ExchangeDatabaseBackupInfo;

/// <summary>
/// Overrides the run, delete, final-status and notification hooks of CloudBackupEngine for a plan
/// made of Exchange databases and storage groups.
/// </summary>
class ExchangeBackupEngine : CloudBackupEngine
{

    /// <summary>
    /// The same plan object passed to the base, kept under its Exchange type for databases, storage
    /// groups, version, compression, encryption and VSS settings.
    /// </summary>
    readonly BackupExchangePlan _backupExchangePlan;

    /// <summary>
    /// One entry per database that entered the scan loop, in plan order. A database skipped by an
    /// interruption never gets an entry, so it counts as neither done nor failed and is absent from
    /// every report. OnTransactionCompleted locks this list while it walks it.
    /// </summary>
    readonly List<ExchangeBackupData> _backupDatas = new List<ExchangeBackupData>();
    /// <summary>
    /// Temp XML files written by SaveMetaData; they are removed in the finally block of the commit
    /// in DoActualBackup.
    /// </summary>
    readonly List<string> _tempFilesToDelete = new List<string>();

    /// <summary>
    /// Assigned only by OnBeforeFinish from the Success flags, so both stay zero until that call.
    /// </summary>
    int _databasesDone;
    int _databasesFailed;
    /// <summary>
    /// Incremented once per database as the scan loop reaches it, whether or not that database
    /// later fails.
    /// </summary>
    int _databasesScanned;


    /// <summary>
    /// Saves the Scanning state at construction, so the run shows as scanning before any work
    /// starts.
    /// </summary>
    public ExchangeBackupEngine(BackupExchangePlan backupPlan) : base(backupPlan)
    {
        _backupExchangePlan = backupPlan;
        Status().Save(ExecutionStatus.Scanning);
    }

    /// <summary>
    /// Logs the host name and each planned database name. The storage group heading and names
    /// appear only when the plan has at least one storage group.
    /// </summary>
    protected override void LogConnectionInfo()
    {
        base.LogConnectionInfo();
        Logger.Info(LocalizedStrings.Messages.InstanceName(), HostNameProvider.GetHostName());
        Logger.Info((object)LocalizedStrings.Messages.ProcessingDatabases());
        foreach (Database database in _backupExchangePlan.Databases)
        {
            Logger.Message(database.Name, new object[0]);
        }
        if (_backupExchangePlan.StorageGroups.Count > 0)
        {
            Logger.Info((object)LocalizedStrings.Messages.ProcessingStorageGroups());
            foreach (StorageGroup storageGroup in _backupExchangePlan.StorageGroups)
            {
                Logger.Message(storageGroup.Name, new object[0]);
            }
        }
    }

    /// <summary>
    /// Wrapped in try so an error while building the summary is logged as a backup failure message
    /// instead of escaping. The failed-count line is written only when at least one database
    /// failed.
    /// </summary>
    protected override void LogRunSummary()
    {
        try
        {
            base.LogRunSummary();
            Logger.Info(LocalizedStrings.Messages.DatabasesCopied(), _databasesDone);

            if (_databasesFailed > 0)
            {
                Logger.Info(LocalizedStrings.Messages.DatabasesFailedCount(), _databasesFailed);
            }
            Logger.Info(LocalizedStrings.Messages.FilesDetails(), Status().TotalUploadedFileCount, SizeFormatter.Format(Status().TotalUploadedFileSize), Status().TotalDeletedFileCount, Status().TotalFailedFileCount);
        }
        catch (Exception e)
        {
            Logger.Error((object)LocalizedStrings.Messages.BackupFailed(), e);
        }
    }

    /// <summary>
    /// Precondition: FileSearch must already be the session built in DoActualBackup, since each
    /// found file is handed to it. Files under tempPath that match the version-specific pattern
    /// list each become an ExchangeFile carrying the file's last write time and a HistoryPath built
    /// from the template, historyPath and the file name. An empty folder gives an empty list.
    /// </summary>
    private List<ExchangeFile> GetExchangeFiles(string tempPath, string historyPath)
    {
        var list = new List<ExchangeFile>();

        foreach (string path in FileSearcher.EnumerateFiles(tempPath, FileSearcher.GetPatternListByVersion(_backupExchangePlan.ExchangeVersion)))
        {
            var item = new ExchangeFile();
            item.DateModifiedUTC = PathHelper.GetLastWriteTimeUTC(path);
            item.HistoryPath = string.Format(LocalizedStrings.Messages.LogFilesHistoryPathTemplate(), historyPath,
                                             BackupPathHelper.GetFileNameWithExtension(path));
            // Hands the snapshot file to the backup session under its history path; the
            // ExchangeFile itself only records path and date for the metadata.
            FileSearch.CheckMoveToFolder(path, item.HistoryPath, false);
            list.Add(item);
        }
        return list;
    }

    /// <summary>
    /// Order matters: the support check and import handling come first, and PrepareBackup runs
    /// before either upload path. Old versions are deleted only after the import is finished and
    /// any hybrid copy has run.
    /// </summary>
    protected override void RunBackupWork()
    {
        // For Exchange accounts the connection must report Exchange support. On a Microsoft target
        // the SGConnection is read through a DedupConnectionAdapter; otherwise PlanConnection is
        // cast straight to DedupConnection. Either failing check throws NotSupportedException
        // before any work is done.
        if (SupportChecker.IsExchangeAccount(PlanConnection))
        {
            bool isMicrosoft = EnvironmentInfo.TargetIsMicrosoft();
            if ((isMicrosoft && !new DedupConnectionAdapter((SGConnection)PlanConnection).IsSupportExchange) ||
                (!isMicrosoft && !((DedupConnection)PlanConnection).IsSupportExchange))
            {
                throw new NotSupportedException(LocalizedStrings.Messages.ExchangeNotSupported());
            }
        }

        bool importInUpload = false;
        bool importStarted = false;
        // importInUpload and importStarted come back through ref. When ProcessSnowballImport
        // returns false the run stops here, with no backup, no import finish and no deletes.
        if (!ProcessSnowballImport(ref importInUpload, ref importStarted))
        {
            return;
        }

        PrepareBackup();

        if (importStarted)
        {
            // Runs only when an import was started in this run.
            UpdateTrackerPlan();
        }

        // An import in upload means only history versions are uploaded. Otherwise a full database
        // backup runs.
        if (importInUpload)
        {
            this.UploadHistoryVersions();
        }
        else
        {
            DoActualBackup();
        }

        this.FinishImport();
        if (this.Plan().IsHybrid())
        {
            this.RunHybridCopy();
        }

        // All() returns true for an empty list, so an uninterrupted run with no databases still
        // queries the web status. History-only runs never do.
        if (InterruptedReason == EngineInterruptedReason.None && !importInUpload && _backupDatas.All(i => i.Success))
        {
            DeleteOldVersions();
        }
    }

    /// <summary>
    /// Retention-based delete items for the current Transfer are always collected, and hybrid plans
    /// add the items from the parameterless GetDeleteCommands. The combined count goes to status
    /// and the log before the items are queued, so an empty result still records and logs a count
    /// of 0.
    /// </summary>
    protected override void PrepareDeletes(ProcessingArgs args)
    {
        int filesToDeleteCount = 0;
        var filesToDelete = new List<BackupItem>(GetDeleteCommands(Transfer, _backupExchangePlan.GetRetentionPolicy()));
        if (this.Plan().IsHybrid())
        {
            filesToDelete.AddRange(GetDeleteCommands());
        }

        filesToDeleteCount = filesToDelete.Count;
        Status().FilesToDeleteCount = filesToDeleteCount;
        Logger.Info(LocalizedStrings.Messages.FilesToDelete(), filesToDeleteCount);

        base.EnqueueOperations(args, filesToDelete);
    }

    /// <summary>
    /// Candidates come from a ScanForExchange over the planned databases on this host, using the
    /// given policy and comparer, the history and the plan mutex. The scan honors CancelToken, and
    /// CollectDeleteItems in the base turns it into the list.
    /// </summary>
    protected override List<BrowseItem> GetDeleteCommands(HistoryComparer comparer, RetentionPolicy policy)
    {
        ScanForExchange retentionScan =
            new ScanForExchange(HostNameProvider.GetHostName(), _backupExchangePlan.Databases, policy, History, comparer, GetPlanMutex());
        retentionScan.SetCancelable(CancelToken);
        List<BrowseItem> files = base.CollectDeleteItems(retentionScan);
        return files;
    }

    /// <summary>
    /// Runs in three phases. It configures options and the upload scope, then scans and queues each
    /// database unless the run is already interrupted, then flushes and commits. Metadata upload
    /// and history writes happen only for an uninterrupted run.
    /// </summary>
    void DoActualBackup()
    {
        // Options for a database backup: include-only filter, VSS full mode, block-level and
        // differential uploads, no empty folders and no fast NTFS scan. The VSS provider and
        // re-backup date come from the plan.
        BackupFileSettings newSettings = this.CreateBackupOptions();
        newSettings.BackupEmptyFolders = false;
        newSettings.BackupFilter.FilterType = FilterTypes.IncludeOnly;
        newSettings.IsSimple = false;
        newSettings.UseVSSFullMode = true;
        newSettings.AlwaysUseVSS = false;
        newSettings.UseFastNtfsScan = false;
        newSettings.UseVSSForDifferentialUpload = false;
        newSettings.UseDifferentialUpload = true;
        newSettings.VSSProviderID = _backupExchangePlan.VSSProviderID;
        newSettings.UseBlockLevelUpload = true;
        newSettings.ReBackupModifiedSinceUTC = _backupExchangePlan.ReBackupModifiedSinceUTC;

        PlanConnection.SetBackupOptions(true, newSettings);

        // Setup transaction
        UploadManager =
            new TransactionLogsScope(_backupExchangePlan.ID, History, Status());

        ((TransactionLogsScope)UploadManager).AddCompletedHandler(OnTransactionCompleted);

        // Starts null so the file-processed handler ignores writers until the scan loop points it
        // at a list.
        List<BackupFileWriter> currentOperations = null;

        // When the run is already interrupted, no session is created and no database is scanned,
        // but the flush below still runs on the new upload scope.
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            BackupEngine backupEngine = new BackupEngine(newSettings, Transfer, this.Plan().ID, CancelToken);
            FileSearch = new BackupSession(newSettings, Transfer, backupEngine, this.Plan().ID, base.IsGfsJobSelected,
                                           CancelToken, Status(), EngineSettings.Instance.ExchangeBlockSize);

            // These host events only update the status text and state: attach and transfer changes
            // save Backuping, scans save Scanning.
            BackupServiceHost.GetInstance().AddDatabaseAttachedHandler(OnDatabaseAttached);
            BackupServiceHost.GetInstance().AddDatabaseScannedHandler(OnDatabaseScanned);
            BackupServiceHost.GetInstance().TransferStatusChanged += OnTransferStatusChanged;

            // Runs for every processed item. BackupFileWriter items go into the current list when
            // one is set, and every item passes through CheckFileSizeLimit.
            FileSearch.AddFileProcessedHandler((sender, e) =>
            {
                if (e.Params is BackupFileWriter && currentOperations != null)
                {
                    currentOperations.Add((BackupFileWriter)e.Params);
                }
                CheckFileSizeLimit(e.Params);
            });

            // A HashSet, so a log folder shared by several databases, or listed again for the
            // plan's storage groups, is registered with VSS once.
            HashSet<string> transactionLogFolders = new HashSet<string>();
            // Records built in this first pass are reused in the scan loop through this
            // dictionary, keyed by the Database object.
            Dictionary<Database, ExchangeBackupData> backupDataByDatabase = new Dictionary<Database, ExchangeBackupData>();
            List<ExchangeComponentInfo> vssComponents = new List<ExchangeComponentInfo>();

            // First pass: builds the records and collects every folder and VSS component before
            // the snapshot filters are registered. Nothing is uploaded yet.
            foreach (Database database in _backupExchangePlan.Databases)
            {
                ExchangeBackupData backupData = new ExchangeBackupData
                {
                    DatabaseName = database.Name,
                    StorageGroupName = database.StorageGroupName
                };
                backupData.ExchangeVersion = _backupExchangePlan.ExchangeVersion;
                backupData.HostName = HostNameProvider.GetHostName();
                backupData.Compressed = _backupExchangePlan.UseCompression;
                backupData.Encrypted = _backupExchangePlan.UseEncryption;
                backupDataByDatabase[database] = backupData;

                // The folder of the data file is always registered; the database's own log folder
                // and its storage group's log path are added only when set.
                transactionLogFolders.Add(BackupServiceHost.ForceDirAppendSlash(database.DataFilePath));

                if (!String.IsNullOrEmpty(database.LogFolderPath))
                {
                    transactionLogFolders.Add(BackupServiceHost.ForceDirAppendSlash(database.LogFolderPath));
                }
                if (!String.IsNullOrEmpty(database.StorageGroupName))
                {
                    transactionLogFolders.Add(
                        BackupServiceHost.ForceDirAppendSlash(
                            _backupExchangePlan.GetStorageGroupByName(database.StorageGroupName).LogPath));
                }

                // Every database adds its database component, and one that belongs to a storage
                // group also adds that group's component. OnTransactionCompleted later completes
                // exactly these per-database components.
                ExchangeComponentInfo component = new DatabaseComponentInfo(database.StorageGroupName, database.Name);
                backupData.VSSComponents.Add(component);

                if (!String.IsNullOrEmpty(database.StorageGroupName))
                {
                    component = new StorageGroupComponentInfo(database.StorageGroupName);
                    backupData.VSSComponents.Add(component);
                }
                vssComponents.AddRange(backupData.VSSComponents);
            }

            // Storage groups listed in the plan add their log paths even when no planned database
            // names them.
            foreach (StorageGroup storageGroup in _backupExchangePlan.StorageGroups)
            {
                transactionLogFolders.Add(BackupServiceHost.ForceDirAppendSlash(storageGroup.LogPath));
            }

            // Registers the folders and components for a snapshot of database and log files; the
            // GetSnapshotPath calls below read from that snapshot.
            BackupServiceHost.GetInstance().RegisterVssFilters(transactionLogFolders, vssComponents,
                                                               VssSnapshotTarget.DatabaseLogFiles, CancelToken);

            // Keyed by storage group name, so a group's log folder is scanned once and its files
            // and writers are shared by every database of that group.
            Dictionary<string, StorageGroupBackupState> storageGroupStates =
                new Dictionary<string, StorageGroupBackupState>();
            // Second pass: stops at the first interruption, and databases not reached get no
            // record in _backupDatas.
            foreach (Database exchangeDatabase in _backupExchangePlan.Databases)
            {
                if (InterruptedReason != EngineInterruptedReason.None)
                {
                    break;
                }

                _databasesScanned++;
                ExchangeBackupData backupData = backupDataByDatabase[exchangeDatabase];
                // Stamped per database at scan time. It becomes the data file version date here,
                // and later the metadata change date and the metadata history date.
                backupData.CreateDateUTC = SizeFormatter.NormalizeDate(DateTime.UtcNow);
                // Writers produced by AddDataFile below land in this database's own list.
                currentOperations = backupData.Operations;

                string dataFileName = BackupPathHelper.GetFileNameWithExtension(exchangeDatabase.DataFilePath);
                // Reads from the snapshot copy of the data file, not the live path. The history
                // path keeps the original file name under host, storage group and database.
                string dataFilePath = BackupServiceHost.GetInstance().GetSnapshotPath(exchangeDatabase.DataFilePath, CancelToken);
                backupData.DataFileHistoryPath = ExchangeHistoryPaths.ConstructDataFileHistoryPath(true, HostNameProvider.GetHostName(),
                                                                                               exchangeDatabase.StorageGroupName,
                                                                                               exchangeDatabase.Name, dataFileName);
                BackupFileWriter dataUploadOperation = FileSearch.AddDataFile(dataFilePath, backupData.DataFileHistoryPath, backupData.CreateDateUTC);
                backupData.DataUploadOperation = dataUploadOperation;
                // A missing snapshot file is only flagged and logged. The database stays in the
                // run, and its reports show Failed through PathNotFoundError.
                if (!DiskFileManager.FileExists(dataFilePath))
                {
                    backupData.PathNotFoundError = true;
                    Logger.Error(LocalizedStrings.Messages.DataFileNotFound(), dataFilePath);
                }

                // For a database outside any storage group, logs come from its own LogFolderPath;
                // when that is empty, no log files are added.
                if (string.IsNullOrEmpty(exchangeDatabase.StorageGroupName))
                {
                    if (!string.IsNullOrEmpty(exchangeDatabase.LogFolderPath))
                    {
                        string logPath = BackupServiceHost.GetInstance().GetSnapshotPath(exchangeDatabase.LogFolderPath, CancelToken);
                        string logHistoryPath = ExchangeHistoryPaths.ConstructLogsHistoryPath(true, HostNameProvider.GetHostName(),
                                                                                          exchangeDatabase.Name, false, null);
                        List<ExchangeFile> logFiles = GetExchangeFiles(logPath, logHistoryPath);
                        backupData.Files.AddRange(logFiles);
                    }
                }
                else
                {
                    // The first database of a group scans the group's log folder, and later
                    // databases of the same group reuse the stored state.
                    if (!storageGroupStates.ContainsKey(exchangeDatabase.StorageGroupName))
                    {
                        StorageGroupBackupState storageGroupState =
                            new StorageGroupBackupState();
                        // From here the file-processed handler adds log writers to the group list
                        // instead of this database's list. It stays pointed there until the next
                        // database iteration.
                        currentOperations = storageGroupState.GetOperations();

                        string path =
                            BackupServiceHost.GetInstance().GetSnapshotPath(
                                _backupExchangePlan.GetStorageGroupByName(exchangeDatabase.StorageGroupName).LogPath, CancelToken);
                        string storageGroupHistoryPath =
                            ExchangeHistoryPaths.ConstructLogsHistoryPath(true, HostNameProvider.GetHostName(),
                                                                      exchangeDatabase.StorageGroupName, false);

                        // A missing log folder is logged and remembered on the group state, and
                        // the file scan still runs on that path.
                        if (!ArchiveStore.DirectoryExists(path))
                        {
                            Logger.Error(LocalizedStrings.Messages.LogFolderError(), path);
                            storageGroupState.SetPathNotFound(true);
                        }

                        storageGroupState.SetFiles(GetExchangeFiles(
                            path, storageGroupHistoryPath));

                        storageGroupStates[exchangeDatabase.StorageGroupName] =
                            storageGroupState;
                    }
                    // Each database of the group copies the group's writers, files and
                    // path-not-found flag as they stand now. A group with two databases therefore
                    // reports the same log writers under both.
                    backupData.Operations.AddRange(
                        storageGroupStates[exchangeDatabase.StorageGroupName].GetOperations());
                    backupData.Files.AddRange(
                        storageGroupStates[exchangeDatabase.StorageGroupName].GetFiles());

                    if (storageGroupStates[exchangeDatabase.StorageGroupName].GetPathNotFound())
                    {
                        backupData.PathNotFoundError = true;
                    }
                }

                Logger.Info(LocalizedStrings.Messages.BackupDatafilesList(), exchangeDatabase.Name,
                            backupData.Operations.Count);
                _backupDatas.Add(backupData);
            }
        }

        // Settings files are saved through the session only for an uninterrupted run that should
        // keep the plan in the cloud.
        if (InterruptedReason == EngineInterruptedReason.None && ShouldSavePlanInCloud())
        {
            ((BackupRunner2)this).SaveSettingsFiles(FileSearch);
        }

        // Clears the progress text and moves to CommitingBackup before the flush.
        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.CommitingBackup);

        // Writers queued from here on, including the metadata uploads, are not attached to any
        // database or storage group.
        currentOperations = null;

        // The flush runs even after an interruption, but CompleteBackup only runs without one. The
        // completed handler is then removed, so OnTransactionCompleted is not subscribed during
        // the metadata commit below.
        UploadManager.Flush();
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            UploadManager.CompleteBackup();
        }
        ((TransactionLogsScope)UploadManager).RemoveCompletedHandler(OnTransactionCompleted);

        if (InterruptedReason == EngineInterruptedReason.None)
        {
            // Metadata uploads queued after this use the same options with encryption turned off.
            newSettings.UseEncryption = false;
            PlanConnection.SetBackupOptions(true, newSettings);

            try
            {
                // needRestart becomes true when at least one SaveMetaData call queued a file, and
                // only then is the scope flushed and completed again. For example, three databases
                // with one failed queue two files and trigger the second flush, while all failed
                // queue nothing and skip it.
                bool needRestart = false;
                UploadManager.BeginCommit();
                foreach (var backupData in _backupDatas)
                {
                    needRestart |= SaveMetaData(backupData);
                }
                if (needRestart)
                {
                    UploadManager.Flush();
                    UploadManager.CompleteBackup();
                }

                // Only successful databases get the metadata path recorded as one more file and
                // their record saved to history; failed ones get no entry from this pass.
                foreach (var backupData in _backupDatas)
                {
                    if (backupData.Success)
                    {
                        var historyFile = new ExchangeFile();
                        historyFile.DateModifiedUTC = backupData.CreateDateUTC;
                        historyFile.HistoryPath = ExchangeHistoryPaths.ConstructMetadataHistoryPath(true,
                                                                                                HostNameProvider.GetHostName(),
                                                                                                backupData.StorageGroupName,
                                                                                                backupData.DatabaseName);
                        backupData.Files.Add(historyFile);
                        History.AddBackupData(backupData, true);
                        History.SaveDatabaseBackupData(backupData);
                    }
                }
            }
            finally
            {
                // Runs even when the commit throws. Each delete failure is logged, and the loop
                // moves on to the next file.
                foreach (var filename in this._tempFilesToDelete)
                {
                    try
                    {
                        DiskFileManager.DeleteFile(filename);
                    }
                    catch (Exception e)
                    {
                        Logger.Error((object)LocalizedStrings.Messages.DeleteError(), e);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when it queued a metadata upload. It returns false for a failed database
    /// or one whose metadata was already backed up, which keeps a second call from uploading twice.
    /// The lock on the record serializes calls for the same database.
    /// </summary>
    private bool SaveMetaData(ExchangeBackupData backupData)
    {
        lock (backupData)
        {
            if (backupData.MetadataIsBackedUp || !backupData.Success) return false;

            DateTime lastModifyDate;
            // The data file's modify date comes from this run's upload writer when there is one,
            // otherwise from the last version in history. With neither it throws, and the commit's
            // finally block still deletes the temp files queued earlier.
            if (backupData.DataUploadOperation != null)
            {
                lastModifyDate = backupData.DataUploadOperation.GetVersion().ModifyDateUTC;
            }
            else
            {
                TorbeRo.Backup.Engine.PlanHistory.File historyFile = History.GetFile(backupData.DataFileHistoryPath);
                if (historyFile != null && historyFile.LastVersion != null)
                {
                    lastModifyDate = historyFile.LastVersion.ModifyDateUTC;
                }
                else
                {
                    throw new Exception(string.Format(LocalizedStrings.Messages.DatabaseFileVersionNotFound(), backupData.DataFileHistoryPath));
                }
            }

            // Adds the database file itself to the file list before serializing, so the XML
            // carries the data file and its version date alongside the log files.
            backupData.Files.Add(new ExchangeFile()
            {
                DateModifiedUTC = lastModifyDate,
                HistoryPath = backupData.DataFileHistoryPath,
                IsDatabaseFile = true,
            });
            History.AddBackupData(backupData, true);
            // The record is serialized to a fresh temp file whose change date is set to
            // CreateDateUTC. That file is then queued for upload under the metadata history path
            // for this host, group and database.
            var tempFileName = BackupPathHelper.GetTempFileName();
            SerializeHelper<ExchangeBackupData>.ToXml(tempFileName, backupData, null, false);
            new BackupMetadataFile(tempFileName).SetChangeDate(backupData.CreateDateUTC);

            IFileRequest metaDataRequest =
                new FileRequest(tempFileName,
                                ExchangeHistoryPaths.ConstructMetadataHistoryPath(true,
                                                                              HostNameProvider.GetHostName(),
                                                                              backupData.StorageGroupName,
                                                                              backupData.DatabaseName),
                                CancelToken);
            FileSearch.Accept(metaDataRequest, false);
            // The temp file is deleted only after the whole commit, once the upload has been
            // queued and flushed, or when the commit fails.
            _tempFilesToDelete.Add(tempFileName);
            // Set last, after the upload is queued, so an exception above leaves it false.
            backupData.MetadataIsBackedUp = true;
        }
        return true;
    }

    protected override ExecutionStatus ResolveFinalStatus(bool planIsCancelled, out BaseError lastError)
    {
        lastError = null;
        // Any failed database makes the run BackupFailed, ahead of a host error or the base
        // status. Counted here: _databasesFailed is filled by OnBeforeFinish, after the final
        // status is saved.
        if (_backupDatas.Any(d => !d.Success))
        {
            // For a cancelled plan, the number of failed databases is logged before BackupFailed
            // is returned. With an empty list, Any is false and the checks below decide.
            if (planIsCancelled)
            {
                Logger.Error(LocalizedStrings.Messages.DatabaseBackupError(), _backupDatas.Count(d => !d.Success));
            }
            return ExecutionStatus.BackupFailed;
        }

        // With no failed database, a LastError left on the service host makes the run BackupError
        // with that message; otherwise the base decides.
        if (BackupServiceHost.GetInstance().LastError != null)
        {
            lastError = new GeneralError(BackupServiceHost.GetInstance().LastError.Message);
            return ExecutionStatus.BackupError;
        }
        return base.ResolveFinalStatus(planIsCancelled, out lastError);
    }

    /// <summary>
    /// Disposes VSS and the host observers on the shared BackupServiceHost instance after the base
    /// cleanup.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        BackupServiceHost.GetInstance().DisposeVss();
        BackupServiceHost.GetInstance().DisposeObservers();
    }

    /// <summary>
    /// The IsInterrupted check and the base call share StatusLock. Once IsInterrupted is true,
    /// further calls return without effect.
    /// </summary>
    internal override void Interrupt(EngineInterruptedReason eReason)
    {
        lock (StatusLock)
        {
            if (IsInterrupted) return;
            base.Interrupt(eReason);
        }
    }

    /// <summary>
    /// Notifications are always allowed for this engine.
    /// </summary>
    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// Counts each recorded database once, as failed or done. The notification and report methods
    /// read these counters, which stay zero until this runs.
    /// </summary>
    protected override void OnBeforeFinish()
    {
        foreach (var backupData in _backupDatas)
        {
            if (!backupData.Success)
            {
                _databasesFailed++;
            }
            else
            {
                _databasesDone++;
            }
        }
        base.OnBeforeFinish();
    }

    /// <summary>
    /// Sends the client-side notification with one entry per recorded database; the list stays
    /// empty when UploadManager is null. An error is logged only when sending fails and the
    /// notification was meant for the end user.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {
        List<ExchangeDatabaseBackupInfo> dataBasesReport = new List<ExchangeDatabaseBackupInfo>();
        if (UploadManager != null)
        {
            foreach (ExchangeBackupData dbData in _backupDatas)
            {
                dataBasesReport.Add(GetClientDatabaseInfo(dbData));
            }
        }

        BackupNotificationExchangeServer notification = new BackupNotificationExchangeServer();
        FillClientNotification(notification);
        notification.Databases = dataBasesReport.ToArray();
        notification.DatabasesCopied = _databasesDone;
        notification.DatabasesFailed = _databasesFailed;
        notification.DatabasesScanned = _databasesScanned;

        notification.ExchangeVersion = _backupExchangePlan.ExchangeVersion;
        notification.InstanceName = HostNameProvider.GetHostName();
        if (!BackupNotification2Proxy.BackupExchangeNotification(notification, CancelToken) && notification.SendNotificationToEndUser)
        {
            Logger.Error(LocalizedStrings.Messages.BackupNotReported(), new object[0]);
        }
    }

    protected override BackupObjectTypes GetBackupObjectType()
    {
        return BackupObjectTypes.Exchange;
    }

    /// <summary>
    /// Carries the same figures as the client notification, built with the web-service types and
    /// sent through Notification.
    /// </summary>
    protected override void SendEmailNotification()
    {
        List<TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo> dataBasesReport = new List<TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo>();
        if (UploadManager != null)
        {
            foreach (ExchangeBackupData dbData in _backupDatas)
            {
                dataBasesReport.Add(GetServiceDatabaseInfo(dbData));
            }
        }

        var notification = new TorbeRo.Backup.Engine.WebService.BackupNotificationExchangeServer();
        FillWebNotification(notification);
        notification.Databases = dataBasesReport.ToArray();
        notification.DatabasesCopied = _databasesDone;
        notification.DatabasesFailed = _databasesFailed;
        notification.DatabasesScanned = _databasesScanned;

        notification.ExchangeVersion = _backupExchangePlan.ExchangeVersion;
        notification.InstanceName = HostNameProvider.GetHostName();
        notification.BackupObjectType = TorbeRo.Backup.Engine.WebService.BackupObjectTypes.Exchange;
        Notification.BackupExchangeNotification(notification);
    }

    /// <summary>
    /// The SMTP path passes the per-database list and the three counters into the report built by
    /// BuildReport.
    /// </summary>
    protected override void SendSmtpNotification()
    {
        List<TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo> dataBasesReport = new List<TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo>();
        if (UploadManager != null)
        {
            foreach (ExchangeBackupData dbData in _backupDatas)
            {
                dataBasesReport.Add(GetServiceDatabaseInfo(dbData));
            }
        }

        BackupReportClient report = BuildReport();
        report.UploadExchangeResult(HostNameProvider.GetHostName(), _backupExchangePlan.ExchangeVersion,
            _databasesScanned, _databasesDone, _databasesFailed, dataBasesReport);
    }

    /// <summary>
    /// Result rule: start at Warning, and PathNotFoundError makes it Failed for good. For each
    /// writer, Error or Done_with_errors sets Failed, which sticks; Done_successfully or
    /// Done_without_action sets Success; any other status leaves the value. So [Done_successfully,
    /// Error, Done_successfully] gives Failed, and no writers gives Warning. The message is the
    /// first non-empty upload path, and sizes sum over all writers.
    /// </summary>
    private ExchangeDatabaseBackupInfo GetClientDatabaseInfo(ExchangeBackupData backupData)
    {
        string backupMessage = null;
        ActionCommandResult resultLastVersion = ActionCommandResult.Warning;
        if (backupData.PathNotFoundError)
        {
            resultLastVersion = ActionCommandResult.Failed;
            // An empty string rather than null, so the first writer's upload path still fills the
            // message.
            backupMessage = string.Empty;
        }

        long size = 0;
        long compressedSize = 0;
        foreach (BackupFileWriter backupTask in backupData.Operations)
        {
            if (string.IsNullOrEmpty(backupMessage))
            {
                backupMessage = backupTask.GetUploadFilePath();
            }

            if (resultLastVersion != ActionCommandResult.Failed)
            {
                if (backupTask.GetOperationResult() == OperationStatus.Done_with_errors ||
                backupTask.GetOperationResult() == OperationStatus.Error)
                {
                    resultLastVersion = ActionCommandResult.Failed;
                }
                else if (backupTask.GetOperationResult() == OperationStatus.Done_without_action ||
                         backupTask.GetOperationResult() == OperationStatus.Done_successfully)
                {
                    resultLastVersion = ActionCommandResult.Success;
                }
            }

            size += backupTask.GetUploadFileSize();
            compressedSize += backupTask.GetUploadedBlocksSize();
        }

        // A null Encrypted is reported as false.
        var db = new ExchangeDatabaseBackupInfo()
                     {
                         DatabaseName = backupData.DatabaseName,
                         Message = backupMessage,
                         Result = resultLastVersion,
                         Size = size,
                 CompressedSize = compressedSize,
                 Encrypted = backupData.Encrypted ?? false,
                 FileCount = backupData.FileCount
                     };
        return db;
    }

    /// <summary>
    /// Mirrors GetClientDatabaseInfo with the web-service types for the e-mail and SMTP reports; a
    /// change to the result rule has to be made in both.
    /// </summary>
    private TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo GetServiceDatabaseInfo(ExchangeBackupData backupData)
    {
        string backupMessage = null;
        TorbeRo.Backup.Engine.WebService.ActionCommandResult resultLastVersion = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Warning;
        if (backupData.PathNotFoundError)
        {
            resultLastVersion = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Failed;
            backupMessage = string.Empty;
        }

        long size = 0;
        long compressedSize = 0;
        foreach (BackupFileWriter backupTask in backupData.Operations)
        {
            if (string.IsNullOrEmpty(backupMessage))
            {
                backupMessage = backupTask.GetUploadFilePath();
            }

            if (resultLastVersion != TorbeRo.Backup.Engine.WebService.ActionCommandResult.Failed)
            {
                if (backupTask.GetOperationResult() == OperationStatus.Done_with_errors ||
                backupTask.GetOperationResult() == OperationStatus.Error)
                {
                    resultLastVersion = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Failed;
                }
                else if (backupTask.GetOperationResult() == OperationStatus.Done_without_action ||
                         backupTask.GetOperationResult() == OperationStatus.Done_successfully)
                {
                    resultLastVersion = TorbeRo.Backup.Engine.WebService.ActionCommandResult.Success;
                }
            }

            size += backupTask.GetUploadFileSize();
            compressedSize += backupTask.GetUploadedBlocksSize();
        }

        var db = new TorbeRo.Backup.Engine.WebService.ExchangeDatabaseBackupInfo()
        {
            DatabaseName = backupData.DatabaseName,
            Message = backupMessage,
            Result = resultLastVersion,
            Size = size,
            CompressedSize = compressedSize,
            Encrypted = backupData.Encrypted ?? false,
            FileCount = backupData.FileCount
        };
        return db;
    }

    /// <summary>
    /// Builds the plain-text event log report: product, version, plan, backup path, bucket and
    /// elapsed time, then the counters and transfer figures. User name and e-mail lines appear only
    /// when set.
    /// </summary>
    protected override string GetEventLogMessage()
    {
        StringBuilder report = new StringBuilder();

        report.Append(LocalizedStrings.Messages.ProductNameLabel()); report.Append(EngineSettings.ProductName); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.VersionLabel()); report.Append(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString()); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.PlanNameLabel()); report.Append(this.Plan().Name);
        report.Append(Environment.NewLine);

        report.Append(LocalizedStrings.Messages.BackupPathLabel()); report.Append(this.Plan().GetActualConnection().BackupPath);
        report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.BucketLabel()); report.Append(this.Plan().GetActualConnection().Bucket);
        report.Append(Environment.NewLine);
        report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.ElapsedTimeLabel()); report.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        report.Append(Environment.NewLine);

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            report.Append(LocalizedStrings.Messages.UserNameLabel()); report.Append(EngineSettings.Instance.NotificationSettings.UserName); report.Append(Environment.NewLine);
        }
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            report.Append(LocalizedStrings.Messages.EmailLabel()); report.Append(EngineSettings.Instance.NotificationSettings.Email); report.Append(Environment.NewLine);
        }

        report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.DatabasesCopiedLabel()); report.Append(_databasesDone); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.FilesUploadedLabel()); report.Append(Status().TotalUploadedFileCount); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.DatabasesFailedLabel()); report.Append(_databasesFailed); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.FilesDeletedLabel()); report.Append(Status().TotalDeletedFileCount); report.Append(Environment.NewLine);
        report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.BytesTransferredLabel()); report.Append(Status().TotalUploadedFileSize); report.Append(Environment.NewLine);
        report.Append(LocalizedStrings.Messages.BytesFreedLabel()); report.Append(this.GetBackupStatusText()); report.Append(Environment.NewLine);
        report.Append(Environment.NewLine);

        // Pre and post action lines appear only for actions that are enabled and were executed,
        // followed by one blank line if either was written.
        if (this.Plan().Actions != null)
        {
            bool extraLine = false;
            if (this.Plan().Actions.Pre != null && this.Plan().Actions.Pre.Enabled && this.Plan().Actions.Pre.Executed)
            {
                report.AppendFormat(LocalizedStrings.Messages.PreActionCommandLine(), this.Plan().Actions.Pre.CommandLine); report.Append(Environment.NewLine);
                report.AppendFormat(LocalizedStrings.Messages.PreActionStatus(), (this.Plan().Actions.Pre.Failed ? LocalizedStrings.Messages.ActionFailed() : LocalizedStrings.Messages.ActionSuccess())); report.Append(Environment.NewLine);
                extraLine = true;
            }
            if (this.Plan().Actions.Post != null && this.Plan().Actions.Post.Enabled && this.Plan().Actions.Post.Executed)
            {
                report.AppendFormat(LocalizedStrings.Messages.PostActionCommandLine(), this.Plan().Actions.Post.CommandLine); report.Append(Environment.NewLine);
                report.AppendFormat(LocalizedStrings.Messages.PostActionStatus(), (this.Plan().Actions.Post.Failed ? LocalizedStrings.Messages.ActionFailed() : LocalizedStrings.Messages.ActionSuccess())); report.Append(Environment.NewLine);
                extraLine = true;
            }
            if (extraLine)
            {
                report.Append(Environment.NewLine);
            }
        }

        return report.ToString();
    }

    /// <summary>
    /// Before the base size check, writers get the import status appended to their description when
    /// it is non-empty; other items go straight to the base.
    /// </summary>
    protected override void CheckFileSizeLimit(BackupItem item)
    {
        string logDescription = base.GetImportStatus(this.CurrentBackupPlan);
        if (item is BackupFileWriter && !string.IsNullOrEmpty(logDescription))
        {
            ((BackupFileWriter)item).AppendDescription(logDescription);
        }
        base.CheckFileSizeLimit(item);
    }

    /// <summary>
    /// For each recorded database not yet completed, tells VSS for every one of its components
    /// whether it succeeded, which means Success with at least one writer. VSSCompleteCalled makes
    /// this happen once per database, and repeats only log at debug level. The list is locked
    /// first, then each Operations list.
    /// </summary>
    private void OnTransactionCompleted(object sender, System.EventArgs e)
    {
        lock (_backupDatas)
        {
            foreach (var backupData in _backupDatas)
            {
                lock (backupData.Operations)
                {
                    if (!backupData.VSSCompleteCalled)
                    {
                        bool backupDataSuccess = backupData.Success && backupData.Operations.Count > 0;
                        Logger.Info(LocalizedStrings.Messages.VssCompleteBackup(), backupData.DatabaseName, backupDataSuccess);
                        foreach (ExchangeComponentInfo backupComponent in backupData.VSSComponents)
                        {
                            BackupServiceHost.GetInstance().CompleteBackup(backupComponent, backupDataSuccess);
                        }
                        backupData.VSSCompleteCalled = true;
                    }
                    else
                    {
                        Logger.Debug((object)LocalizedStrings.Messages.VssCompleteAlreadyCalled());
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies the event description into status and saves Backuping.
    /// </summary>
    void OnDatabaseAttached(object sender, VssEngineEventArgs e)
    {
        Status().Description = e.GetDescription();
        Status().Save(ExecutionStatus.Backuping);
    }

    /// <summary>
    /// Copies the event description into status and saves Scanning.
    /// </summary>
    void OnDatabaseScanned(object sender, VssEngineEventArgs e)
    {
        Status().Description = e.GetDescription();
        Status().Save(ExecutionStatus.Scanning);
    }

    /// <summary>
    /// Copies the transfer description into status and saves Backuping.
    /// </summary>
    void OnTransferStatusChanged(object sender, TransferStatusArgs e)
    {
        Status().Description = e.GetDescription();
        Status().Save(ExecutionStatus.Backuping);
    }

    /// <summary>
    /// Scan result for one storage group, shared by all databases of that group within one
    /// DoActualBackup call. The constructor starts both lists empty, so the getters never return
    /// null before SetFiles is called.
    /// </summary>
    private class StorageGroupBackupState
    {
        private List<BackupFileWriter> _operations;
        private List<ExchangeFile> _files;
        private bool _pathNotFound;

        public List<BackupFileWriter> GetOperations()
        {
            return _operations;
        }

        private void SetOperations(List<BackupFileWriter> value)
        {
            _operations = value;
        }

        public List<ExchangeFile> GetFiles()
        {
            return _files;
        }

        public void SetFiles(List<ExchangeFile> value)
        {
            _files = value;
        }

        public bool GetPathNotFound()
        {
            return _pathNotFound;
        }

        public void SetPathNotFound(bool value)
        {
            _pathNotFound = value;
        }

        public StorageGroupBackupState()
        {
            this.SetOperations(new List<BackupFileWriter>());
            this.SetFiles(new List<ExchangeFile>());
        }
    }
}
