/*
 * Backs up the databases of one SQL Server instance, sends the resulting files to the plan's
 * storage, and reports the outcome through logs, notifications and a final status. RunBackupWork
 * drives the run: Backup connects to the instance, picks the databases and runs RunBackup on a
 * task tracker; RunBackup writes one local backup file per database and registers it in history.
 * Each result, including failures, goes through CheckFileSizeLimit into sqlOperations, and
 * UploadPendingFiles later drains that list. RunParallelJob can start a second RunBackup for
 * another backup type while the main one runs, so the counters, the lock registry and the pending
 * list are shared under locks or Interlocked. ResolveFinalStatus and the ErrorCounter class turn
 * the recorded failures into Failed or Warning.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.MSSQL.Exceptions;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Utils.Report;

using TorbeRo.Base;
using TorbeRo.Base.StreamImpl;

using TorbeRo.Backup.Engine.Plan;

using SG = TorbeRo.Client.SG.MBS;
using WebService = TorbeRo.Backup.Engine.WebService;

/// <summary>
/// Extends the cloud engine with SQL Server specifics; Backup must have run before RunParallelJob
/// or PrepareDeletes can use the connection, database list and instance history that it fills.
/// </summary>
internal class SqlServerBackup : CloudBackupEngine {
    #region Fields

    /// <summary>
    /// Compared with the HRESULT that Marshal.GetHRForException returns for an IOException, so that
    /// a full disk can be told apart from other IO failures.
    /// </summary>
    private const int ER_DISK_FULL = unchecked((int)0x80070070);

    /// <summary>
    /// Instance history loaded in Backup. RunParallelJob reuses it, and PrepareDeletes returns
    /// early while it is still null.
    /// </summary>
    private InstanceHistory instance;
    /// <summary>
    /// Set in Backup; StartParallelBackup reads SupportsCompression from it, so it must be assigned
    /// first.
    /// </summary>
    private SqlServerConnection sqlServer;
    private readonly BackupDatabasePlan mBackupDatabasePlan;
    /// <summary>
    /// Counts only failures not classed as expected (see the catch in RunBackup); any value above
    /// zero makes ResolveFinalStatus return Failed.
    /// </summary>
    private int mErrorCount;
    /// <summary>
    /// Message of the last counted failure; when main and parallel jobs both fail, whichever wrote
    /// last is reported.
    /// </summary>
    private string mErrorMessage;
    /// <summary>
    /// Incremented with Interlocked because the main job and a parallel job can both run RunBackup
    /// at once.
    /// </summary>
    private int mBackedUpCount;
    /// <summary>
    /// Counts backup attempts per database and type; a re-backup undoes its own increment so that
    /// the retry counts once.
    /// </summary>
    private int dbScannedCount;
    /// <summary>
    /// Set when a selected database is not on the server; ResolveFinalStatus then returns Warning
    /// before looking at any other counter.
    /// </summary>
    private bool databaseNotFound;
    /// <summary>
    /// Static, so all instances share it. Backup replaces it on every run, and StartParallelBackup
    /// uses it both for scheduling and as the lock object for parallelJobRunning.
    /// </summary>
    private static TaskTracker taskTracker;
    /// <summary>
    /// Allows at most one parallel job at a time across instances; it is read and written only
    /// while holding the taskTracker lock.
    /// </summary>
    private static bool parallelJobRunning;
    private BackupType backupType;

    /// <summary>
    /// Filled once in Backup and then reused by parallel jobs and PrepareDeletes.
    /// </summary>
    private List<SqlDatabase> mDatabases = new List<SqlDatabase>();
    private string sqlVersion = string.Empty;
    private string sqlEdition = string.Empty;
    /// <summary>
    /// Registry of database and backup-type pairs that are being backed up, so the main and
    /// parallel jobs do not run the same pair at the same time.
    /// </summary>
    private readonly BackupLockRegistry sqlOpStatuses = new BackupLockRegistry();
    /// <summary>
    /// Guards the per-run inProgressFiles list, which RunBackup and its progress handler change
    /// from different threads.
    /// </summary>
    private object progressLock = new object();
    /// <summary>
    /// Date of the last known full backup per database name; DateTime.MinValue means unknown.
    /// Access goes through the two locked helpers below.
    /// </summary>
    private Dictionary<string, DateTime> prevBackupDates = new Dictionary<string, DateTime>();
    /// <summary>
    /// Backup items waiting for upload; CheckFileSizeLimit adds to it and UploadPendingFiles
    /// removes from it, both under a lock on the list itself.
    /// </summary>
    private List<SqlBackupFile> sqlOperations = new List<SqlBackupFile>();

    #endregion

    #region Constructors

    public SqlServerBackup(BackupDatabasePlan plan)
        : base(plan) {
        this.mBackupDatabasePlan = plan;
        // The status moves to Preparing as soon as the engine is built, before any work starts.
        this.Status().Save(ExecutionStatus.Preparing);
    }

    #endregion

    #region Properties

    public BackupType BackupType {
        get { return backupType; }
        set { backupType = value; }
    }

    public override bool ShouldSendNotification() {
        // Transaction-log runs notify only on failure; for example, a LogTransaction run ending in
        // Warning sends nothing, while a Full run falls through to the base rule.
        if (BackupType == BackupType.LogTransaction && Status().Mode != ExecutionStatus.Failed) {
            return false;
        }

        return base.ShouldSendNotification();
    }

    protected override bool IsNotificationAllowed
    {
        // Always allowed here; whether a notification goes out is left to ShouldSendNotification.
        get { return true; }
    }

    #endregion

    #region Methods

    protected override void LogConnectionInfo() {
        base.LogConnectionInfo();
        Logger.Info(LocalizedStrings.Messages.InstanceNameFormat(), mBackupDatabasePlan.InstanceName);
        Logger.Info(LocalizedStrings.Messages.DatabaseSelectionTypeFormat(), mBackupDatabasePlan.DatabaseSelectionType);
        if (mBackupDatabasePlan.DatabaseSelectionType == DatabaseSelectionType.SelectedDatabases)
            Logger.Info(LocalizedStrings.Messages.DatabasesFormat(), string.Join(LocalizedStrings.Messages.DatabaseSeparator(), mBackupDatabasePlan.Databases.ToArray()));
        Logger.Info(LocalizedStrings.Messages.ConnectionTypeFormat(), mBackupDatabasePlan.SecureConnection ? LocalizedStrings.Messages.SecureConnection() : LocalizedStrings.Messages.UnsecureConnection());
        Logger.Info(LocalizedStrings.Messages.AuthenticationTypeFormat(), mBackupDatabasePlan.WindowsAuthentication ? LocalizedStrings.Messages.WindowsAuthentication() : LocalizedStrings.Messages.SqlServerAuthentication());
        // The user name is logged only for SQL Server authentication; the password is not logged.
        if (!mBackupDatabasePlan.WindowsAuthentication)
            Logger.Info(LocalizedStrings.Messages.UserNameFormat(), mBackupDatabasePlan.UserName);
        Logger.Info(LocalizedStrings.Messages.BackupTypeFormat(), BackupType);
        Logger.Info(LocalizedStrings.Messages.VerifyFormat(), mBackupDatabasePlan.Verify);
    }

    protected override void LogRunSummary() {
        // Wrapped so that a failure while reading status or counters only logs an error instead of
        // ending the run.
        try {
            base.LogRunSummary();
            Logger.Info(LocalizedStrings.Messages.SqlServerInfoFormat(), sqlVersion, sqlEdition, mBackedUpCount);
            // The failed-database line is written only when at least one failure was counted.
            if (mErrorCount > 0) {
                Logger.Info(LocalizedStrings.Messages.FailedCountFormat(), mErrorCount);
            }
            Logger.Info(LocalizedStrings.Messages.BackupResultFormat(), Status().TotalUploadedFileCount, SizeFormatter.Format(Status().TotalUploadedFileSize), Status().TotalDeletedFileCount, Status().TotalFailedFileCount);
        }
        catch (Exception ex) {
            Logger.Error((object)LocalizedStrings.Messages.CannotGetBackupResult(), ex);
        }
    }

    /// <summary>
    /// Order matters: history is prepared before any backup, the tracker plan is updated only when
    /// importStarted is set, and when importInUpload is set only history versions are uploaded
    /// instead of a new backup.
    /// </summary>
    protected override void RunBackupWork() {
        bool importInUpload = false;
        bool importStarted = false;
        if (!ProcessSnowballImport(ref importInUpload, ref importStarted)) {
            return;
        }

        PrepareBackup();
        if (importStarted) {
            UpdateTrackerPlan();
        }

        if (importInUpload) {
            UploadHistoryVersions();
        }
        else {
            Backup();
        }

        FinishImport();

        if (Plan().IsHybrid()) {
            RunHybridCopy();
        }

        if (InterruptedReason == EngineInterruptedReason.None && !importInUpload) {
            DeleteOldVersions();
        }
    }

    /// <summary>
    /// Locked because the main and parallel jobs both read and write the dictionary.
    /// </summary>
    private void SetFilePrevBackupDate(string filename, DateTime dateTime) {
        lock (prevBackupDates)
            prevBackupDates[filename] = dateTime;
    }

    /// <summary>
    /// Returns the stored date, or inserts and returns DateTime.MinValue the first time a name is
    /// asked for, so callers can test for MinValue to mean unknown.
    /// </summary>
    private DateTime GetFilePrevBackupDate(string filename) {
        lock (prevBackupDates) {
            if (!prevBackupDates.ContainsKey(filename)) {
                prevBackupDates[filename] = DateTime.MinValue;
            }
            return prevBackupDates[filename];
        }
    }

    /// <summary>
    /// Loads the database's history under a lock on the history object and returns the latest entry
    /// date, or MinValue when there are no entries; for example, entries dated the 2nd and 9th give
    /// the 9th.
    /// </summary>
    private DateTime GetMaxHistoryDate(DatabaseHistory sqlServerHistory) {
        var maxHistoryDate = DateTime.MinValue;
        lock (sqlServerHistory) {
            sqlServerHistory.LoadHistory();
            foreach (var history in sqlServerHistory.FullHistory) {
                if (history.Date > maxHistoryDate) {
                    maxHistoryDate = history.Date;
                }
            }
        }

        return maxHistoryDate;
    }

    /// <summary>
    /// Backs up each database in turn; the main job (parallelJob false) and a parallel job both use
    /// it. Items that succeed or fail go through CheckFileSizeLimit, so they land in sqlOperations
    /// for a later UploadPendingFiles call, and the method waits on databasesBackupInfo before
    /// returning.
    /// </summary>
    private void RunBackup(IEnumerable<SqlDatabase> databases, BackupFileSettings backupSettings, bool useCompression,
        InstanceHistory sqlServerHistory, BackupType requestedType, bool parallelJob, CancellationState cancellation) {
        // Status rows for the databases still being backed up in this call; the progress handler
        // and the loop both change it under progressLock.
        var inProgressFiles = new List<FileInProgressStatus>();
        var databaseName = string.Empty;

        // The handler reads the captured databaseName, which the loop reassigns for each database,
        // so progress always goes to the database now being processed. A value below 100 marks its
        // row DataProgress and 100 marks it Complete.
        cancellation.AddProgressHandler((s, args) => {
            Status().Description = string.Format(Resources.strBackupDatabase, databaseName, args.Progress);
            lock (progressLock) {
                foreach (var inProgressFile in inProgressFiles) {
                    if (inProgressFile.FiniName == LocalizedStrings.Messages.BackupDatabasePrefix() + databaseName) {
                        inProgressFile.Progress = args.Progress;
                        inProgressFile.FiniStatus = args.Progress < 100 ? OperationStatus.DataProgress : OperationStatus.Complete;
                        break;
                    }
                }
            }

            // The status collection is replaced only while some database is still listed.
            if (inProgressFiles.Count > 0)
                Status().SqlFileInProgressCollection = inProgressFiles;
            Status().Save(ExecutionStatus.Copying);
        });

        List<BackupItem> databasesBackupInfo = new List<BackupItem>();

        foreach (SqlDatabase database in databases) {
            // Reset for each database, so one database being promoted to Full does not carry over
            // to the next.
            BackupType iType = requestedType;

            // An interrupt skips every remaining database but still lets the loop reach the final
            // wait, while cancellation below leaves the loop at once.
            if (InterruptedReason != EngineInterruptedReason.None) {
                continue;
            }

            // One timestamp per database names the backup file and dates its history version and
            // upload item.
            DateTime localCreationTime = SizeFormatter.ToBackupTime(DateTime.UtcNow);

            if (cancellation.Cancelled) {
                break;
            }

            // A database whose name matches this value by ordinal comparison is never backed up.
            if (string.CompareOrdinal(database.Name, LocalizedStrings.Messages.SkippedDatabaseName()) == 0) {
                continue;
            }

            databaseName = database.Name;
            lock (progressLock) {
                inProgressFiles.Add(new FileInProgressStatus() { DisplayName = database.Name, Size = -1L, FiniName = LocalizedStrings.Messages.BackupDatabasePrefix() + database.Name });
            }

            try {
                DatabaseHistory databasePrevBackupInfo = null;
                if (sqlServerHistory != null) {
                    databasePrevBackupInfo = sqlServerHistory.GetDatabaseHistory(databaseName);
                }
                // Seeds the previous-backup date from history only the first time a database is
                // seen in this engine; later calls keep the date set by this run.
                if (GetFilePrevBackupDate(databaseName) == DateTime.MinValue && databasePrevBackupInfo != null) {
                    SetFilePrevBackupDate(databaseName, GetMaxHistoryDate(databasePrevBackupInfo));
                }
                // A Differential or LogTransaction request for a database with no full history
                // cannot build on a base. The main job switches it to Full, and a parallel job
                // skips the database.
                if (iType != BackupType.Full) {
                    if (databasePrevBackupInfo == null || databasePrevBackupInfo.FullHistory.Count == 0) {
                        if (parallelJob) {
                            Logger.Debug(LocalizedStrings.Messages.NoPreviousFullFormat(), databaseName, iType);
                            continue;
                        }

                        Logger.Info(LocalizedStrings.Messages.FullWillBeDoneFormat(), databaseName);
                        iType = BackupType.Full;
                    }
                }

                // The loop repeats only when SqlReBackupException asks for a retry as Full; every
                // other path breaks out after one pass.
                while (true) {
                    // A database with this name takes only full backups, so it is left alone for
                    // any other type.
                    if (iType != BackupType.Full && string.CompareOrdinal(database.Name, LocalizedStrings.Messages.FullOnlyDatabaseName()) == 0) {
                        break;
                    }

                    // When the other job already holds this database and type, the attempt is
                    // skipped rather than waited for.
                    if (!sqlOpStatuses.TryAcquire(database, iType)) {
                        Logger.Info(LocalizedStrings.Messages.BackupSkippedFormat(), iType, database.Name);
                        break;
                    }

                    try {
                        try {
                            Interlocked.Increment(ref dbScannedCount);

                            // Only the main job checks older history versions with status
                            // MSSQLServer. Each one is queued for upload again if its file is
                            // still in the local folder; otherwise it is reported as missed.
                            if (!parallelJob && databasePrevBackupInfo != null) {
                                foreach (HistoryEntry history in databasePrevBackupInfo.ShortHistory) {
                                    foreach (BackupFileInfo version in history.Versions) {
                                        if (version.Status != MSSQLBackupFileStatus.MSSQLServer)
                                            continue;

                                        Logger.Debug(LocalizedStrings.Messages.MissedBackupFormat(), version.HistoryPath, version.BackupTime, version.BackupType);
                                        var missedDatabaseBackupPath = BackupPathHelper.Combine(
                                            EngineSettings.Instance.GetMSSQLLocalFolder(mBackupDatabasePlan.InstanceName),
                                            PathResolver.GetBackupFileName(database.Name, version.BackupType, version.BackupTime));
                                        bool missedBackupProcessed = false;

                                        try {
                                            File historyFile = null;
                                            FileVersion historyVersion = null;
                                            // A history file and version are built only when the
                                            // version has a positive database id, so the re-queued
                                            // item stays linked to that record; otherwise both are
                                            // passed as null.
                                            if (version.DbId > 0) {
                                                historyFile = new File(version.HistoryPath);
                                                historyVersion = new FileVersion(historyFile, version.BackupTime, version.Size);
                                                historyVersion.isSimple = backupSettings.IsSimple;
                                                historyVersion.DBId = version.DbId;
                                                historyFile.Versions.Add(historyVersion);
                                            }

                                            var missedDatabaseBackup = new SqlBackupFile(mBackupDatabasePlan.InstanceName,
                                                databaseName, version.Entry.Date, version.BackupType, version.BackupTime,
                                                version.Size, version.Id, missedDatabaseBackupPath,
                                                PlanConnection, backupSettings, historyFile, historyVersion);
                                            // A differential that was written directly carries its
                                            // base path and time over, so the re-queued upload
                                            // keeps that link.
                                            if (DiskFileManager.Exists(missedDatabaseBackupPath)) {
                                                if (!string.IsNullOrEmpty(version.DifferentialBasePath)) {
                                                    missedDatabaseBackup.IsDirectlyBackedupAsDiff = true;
                                                    missedDatabaseBackup.DifferentialBasePath = version.DifferentialBasePath;
                                                    missedDatabaseBackup.DifferentialBaseBackupTime = version.DifferentialBaseBackupTime;
                                                }

                                                CheckFileSizeLimit(missedDatabaseBackup);
                                            }
                                            else {
                                                missedBackupProcessed = true;
                                            }
                                        }
                                        // if getting file size is failed because the backup file is not found 
                                        catch (System.IO.FileNotFoundException) {
                                            missedBackupProcessed = true;
                                        }

                                        // if this missed backup file not found
                                        if (missedBackupProcessed) {
                                            Logger.Error(LocalizedStrings.Messages.MissedBackupHistoryFormat(), version.HistoryPath, version.BackupTime);
                                            var missedBackupMessage = string.Format(Resources.errorMissedDatabaseBackup, database.Name, missedDatabaseBackupPath);

                                            Logger.Error((object)missedBackupMessage);
                                            var missedOperation = new SqlBackupFile(mBackupDatabasePlan.InstanceName,
                                                databaseName, localCreationTime, iType,
                                                version.BackupTime, 0L, -1, string.Empty, PlanConnection, backupSettings);
                                            missedOperation.SetStatus(OperationStatus.Failed);
                                            missedOperation.SetError(new MissedBackupException(missedBackupMessage));
                                            CheckFileSizeLimit(missedOperation);

                                            ErrorReporter.Report(new OperationReport(missedOperation, missedBackupMessage));
                                            History.DeleteVersion(version.Id);

                                            if (iType != BackupType.Full && GetFilePrevBackupDate(databaseName) == history.Date) {
                                                Logger.Error(LocalizedStrings.Messages.LogBackupDisabledFormat(), iType);
                                                SetFilePrevBackupDate(databaseName, DateTime.MinValue);
                                                iType = BackupType.Full;
                                            }
                                        }
                                    }
                                }
                            }

                            // The new backup is made only when no interrupt arrived while older
                            // versions were being checked.
                            if (InterruptedReason == EngineInterruptedReason.None) {
                                var fileNameWithoutExt = PathResolver.GetBackupFileName(database.Name, iType, localCreationTime);

                                var backupPath = BackupPathHelper.Combine(
                                    EngineSettings.Instance.GetMSSQLLocalFolder(mBackupDatabasePlan.InstanceName),
                                    fileNameWithoutExt);
                                database.Backup(iType, backupPath, useCompression,
                                    mBackupDatabasePlan.Verify, mBackupDatabasePlan.CopyOnly, cancellation);

                                // Only a full backup moves the base date forward; differential and
                                // log backups keep pointing at the last full one.
                                if (iType == BackupType.Full)
                                    SetFilePrevBackupDate(databaseName, localCreationTime);

                                // When no file ends up at backupPath, no history version, count or
                                // upload item is created for this database.
                                if (DiskFileManager.Exists(backupPath)) {

                                    //Copy
                                    if (!string.IsNullOrEmpty(mBackupDatabasePlan.CopyFullToAnotherLocation) && iType == BackupType.Full) {
                                        DiskFileManager.Copy(backupPath,
                                            BackupPathHelper.Combine(mBackupDatabasePlan.CopyFullToAnotherLocation,
                                                string.Format(LocalizedStrings.Messages.CopyBackupNameFormat(), database.Name)), true);
                                    }

                                    var fileSize = new BackupMetadataFile(backupPath).Length;
                                    // The returned id links the upload item built below to the new
                                    // history version.
                                    var dbId = History.AddBackupVersion(backupPath, iType, database.Name, localCreationTime, mBackupDatabasePlan.InstanceName);

                                    Interlocked.Increment(ref mBackedUpCount);
                                    lock (progressLock) {
                                        // The finished database's row is removed so the status no
                                        // longer shows it in progress.
                                        for (var i = 0; i < inProgressFiles.Count; i++) {
                                            if (inProgressFiles[i].FiniName == LocalizedStrings.Messages.BackupDatabasePrefix() + database.Name) {
                                                inProgressFiles.Remove(inProgressFiles[i]);
                                                break;
                                            }
                                        }
                                    }
                                    if (InterruptedReason == EngineInterruptedReason.None) {
                                        // An upload item needs a base date; a non-full backup with
                                        // neither a seeded nor a recorded full date fails here and
                                        // goes to the catch below.
                                        if (GetFilePrevBackupDate(databaseName) == DateTime.MinValue) {
                                            throw new Exception(LocalizedStrings.Messages.PreviousBackupDateMissing());
                                        }

                                        // The third argument is the base full date from
                                        // prevBackupDates, not this backup's own time, which is
                                        // passed as localCreationTime.
                                        var operationsResult = new SqlBackupFile(mBackupDatabasePlan.InstanceName,
                                            databaseName,
                                            GetFilePrevBackupDate(databaseName), iType,
                                            localCreationTime, fileSize, dbId, backupPath, PlanConnection, backupSettings);
                                        // Tags the item so that each job's UploadPendingFiles call
                                        // uploads only its own items.
                                        operationsResult.IsParallel = parallelJob;
                                        CheckFileSizeLimit(operationsResult);

                                        databasesBackupInfo.Add(operationsResult);
                                    }
                                }
                            }
                        }
                        catch (SqlReBackupException) {
                            Logger.Info(LocalizedStrings.Messages.DatabaseRebackupFormat(), database.Name, iType);
                            Interlocked.Decrement(ref dbScannedCount);
                            sqlOpStatuses.Release(database, iType);
                            if (iType == BackupType.Full)
                                throw;
                            iType = BackupType.Full;
                            continue; //while(true)
                        }
                        break;
                    }
                    finally {
                        // Runs on every exit from an attempt, including the retry path, so the
                        // registry entry never outlives the attempt.
                        sqlOpStatuses.Release(database, iType);
                    }
                }
            }
            catch (Exception ex) {
                // After cancellation, failures are dropped without logging, counting or reporting.
                if (!cancellation.Cancelled) {

                    // Computed for every exception but used only to spot the disk-full IOException
                    // below.
                    int hr = Marshal.GetHRForException(ex);
                    // Failures expected from a database's state, its recovery model, a full disk
                    // or lack of temp space are logged at debug level and not counted in
                    // mErrorCount.
                    if (ex is InvalidDatabaseStateException) {
                        Logger.Debug((object)ex.Message);
                    }
                    else {
                        // A database in a recovery model that does not allow the requested type is
                        // logged only at debug level and not counted in mErrorCount; its failed
                        // operation below makes ErrorCounter report it as a warning.
                        if (ex is InvalidRecoveryModelException) {
                            Logger.Debug((object)ex.Message);
                        }
                        else if (ex is System.IO.IOException && hr == ER_DISK_FULL || ex is SqlNotEnoughSpaceInTempException) {
                            Logger.Debug((object)ex.Message);
                        }
                        else {
                            Interlocked.Increment(ref mErrorCount);
                            mErrorMessage = ex.Message;
                            Logger.Error((object)string.Format(LocalizedStrings.Messages.BackupDatabaseErrorFormat(), database.Name), ex);
                        }
                    }

                    // Every failure that is not cancelled becomes a failed item with size 0, id -1
                    // and no path, so it shows up in reports and in ErrorCounter.
                    var failedOperation = new SqlBackupFile(mBackupDatabasePlan.InstanceName,
                        databaseName, localCreationTime, iType,
                        localCreationTime, 0L, -1, string.Empty, PlanConnection, backupSettings);
                    failedOperation.SetStatus(OperationStatus.Failed);
                    failedOperation.SetError(ex);
                    CheckFileSizeLimit(failedOperation);
                    ErrorReporter.Report(new OperationReport(failedOperation, ex.Message));
                }
            }
        }

        Logger.Info(LocalizedStrings.Messages.DatabaseBackupFinishedFormat(), parallelJob ? LocalizedStrings.Messages.ParallelBackupMode() : LocalizedStrings.Messages.MainBackupMode());
        // Returns only after the items collected in this call are finished or cancellation is
        // signalled.
        BackupItem.WaitForCompletion(databasesBackupInfo, 5000, cancellation);
    }

    /// <summary>
    /// Runs the main job end to end: connect, choose databases, back them up on the task tracker,
    /// optionally save the plan to the cloud, then upload what is still pending. Each tracker stage
    /// is awaited before the next starts.
    /// </summary>
    private void Backup() {
        taskTracker = new TaskTracker();
        sqlServer = new SqlServerConnection(mBackupDatabasePlan.InstanceName);
        sqlServer.SetSecureConnection(mBackupDatabasePlan.SecureConnection);
        sqlServer.IsWindowsAuthentication = mBackupDatabasePlan.WindowsAuthentication;
        if (!sqlServer.IsWindowsAuthentication) {
            sqlServer.Login = mBackupDatabasePlan.UserName;
            sqlServer.Password = mBackupDatabasePlan.Password;
        }
        // Version and edition are kept for the run summary and the notifications.
        sqlVersion = sqlServer.GetVersion().ToString();
        sqlEdition = sqlServer.GetEdition().ToString();
        Logger.Trace(LocalizedStrings.Messages.SqlServerNameCaption() + sqlServer.ServerName);

        switch (mBackupDatabasePlan.DatabaseSelectionType) {
            case DatabaseSelectionType.AllDatabases:
                mDatabases.AddRange(sqlServer.GetDatabases());
                break;
            case DatabaseSelectionType.AllUserDatabases:
                mDatabases.AddRange(sqlServer.GetDatabases().FindAll(IsUserDatabase));
                break;
            case DatabaseSelectionType.AllSystemDatabases:
                mDatabases.AddRange(sqlServer.GetDatabases().FindAll(IsSystemDatabase));
                break;
            case DatabaseSelectionType.SelectedDatabases:
                // A selected name with no ordinal match is reported and flagged, and the others
                // still run; for example, selecting two databases when only one exists backs up
                // one and ends as Warning.
                foreach (string selectedName in mBackupDatabasePlan.Databases) {
                    string name = selectedName;
                    SqlDatabase database = sqlServer.GetDatabases().Find(x => string.CompareOrdinal(x.Name, name) == 0);
                    if (database != null) {
                        mDatabases.Add(database);
                    }
                    else {
                        Logger.Error(LocalizedStrings.Messages.DatabaseNotFoundFormat(), name);
                        ErrorReporter.Report(new OperationReport(PlanConnection, Resources.strErrorDatabaseNotFound, OperationTypes.Backup, name, 0L, mBackupDatabasePlan.ID, DateTime.Now, 0));
                        databaseNotFound = true;
                    }
                }
                break;
            default:
                // Any other selection type stops the run before anything is backed up.
                throw new ArgumentOutOfRangeException();
        }

        UploadManager = new SqlUploadManager(mBackupDatabasePlan.ID, History, Status());
        BackupFileSettings backupOptions = CreateBackupOptions();
        // When the server compresses the backup itself, the upload options do not compress again;
        // only servers without that support get compression here when the plan asks for it.
        backupOptions.UseCompression = !sqlServer.SupportsCompression && mBackupDatabasePlan.UseCompression;
        backupOptions.IsSimple = true;
        PlanConnection.SetBackupOptions(true, backupOptions);
        EngineSettings.Instance.FindShareAndConnect(EngineSettings.Instance.MSSQLLocalFolder);
        // History for the instance is loaded after the share connection, and RunBackup needs it to
        // find earlier versions.
        HistoryStore historyStore = HistoryStore.Create(PlanConnection, true);
        instance = historyStore.GetInstanceHistory(mBackupDatabasePlan.InstanceName);
        bool useCompression = mBackupDatabasePlan.UseCompression && sqlServer.SupportsCompression;
        var cancelable = new CancelableHandle();

        // Failures inside the main job are logged here and do not stop the run, so the cloud save
        // and uploads below still happen.
        taskTracker.StartTask(() => {
            try {
                Logger.Info((object)(LocalizedStrings.Messages.StartedBackupPrefix() + BackupType));
                using (new CancelLink(cancelable, CancelToken)) {
                    RunBackup(mDatabases, backupOptions, useCompression, instance, BackupType, false, cancelable);
                    // Turns a cancellation seen during RunBackup into an exception, so
                    // BackupFinished is logged only for a job that was not cancelled.
                    ByteEncoder.ThrowIfCancelled(cancelable);
                }
                Logger.Info((object)LocalizedStrings.Messages.BackupFinished());
            }
            catch (Exception ex) {
                Logger.Error((object)LocalizedStrings.Messages.BackupFailed());
                Logger.Error((object)ex.Message, ex);
            }
        }, cancelable);
        taskTracker.WaitForAll();

        taskTracker.StartTask(() => {
            // The plan is saved to the cloud only when the run was not interrupted. That upload
            // uses full, non-simple options with the plan's own compression, and each item goes
            // through CheckFileSizeLimit like the backup items.
            if (InterruptedReason == EngineInterruptedReason.None && ShouldSavePlanInCloud()) {
                backupOptions.IsSimple = false;
                backupOptions.UseCompression = mBackupDatabasePlan.UseCompression;
                var engine = new BackupEngine(backupOptions, Transfer, Plan().ID, CancelToken);
                using (BackupFileUploader uploader = BackupSession.Create(backupOptions, Transfer, engine, Plan().ID, false, CancelToken, GetImportStatus(mBackupDatabasePlan), null, null)) {
                    uploader.AddItemHandler((s, args) => CheckFileSizeLimit(args.Params));
                    ThrottleUploader(uploader);
                }
            }
            // The description is cleared and the upload manager flushed even when the cloud save
            // is skipped.
            Status().Description = string.Empty;
            Status().Save();
            UploadManager.Flush();
        }, CancelToken);
        taskTracker.WaitForAll();

        UploadManager.WaitForUploads();
        // After the upload manager is idle, any main-job items still in sqlOperations are
        // uploaded.
        UploadPendingFiles(useCompression, false);
    }

    /// <summary>
    /// Uploads the pending items of one job at a time, matched on IsParallel, with several uploads
    /// running at once. An item whose upload throws is logged and stays in sqlOperations.
    /// </summary>
    private void UploadPendingFiles(bool useCompression, bool parallelJob = false) {
        var uploaded = new List<SqlBackupFile>();
        SqlBackupFile[] pending;
        // A copy taken under the lock is walked, since CheckFileSizeLimit may still add to the
        // list from the other job's task.
        lock (sqlOperations) {
            pending = sqlOperations.ToArray();
        }
        Logger.Trace(LocalizedStrings.Messages.UploadingFilesFormat(), pending.Length, parallelJob);
        Parallel.ForEach(pending, file => {
            try {
                if (file.IsParallel == parallelJob) {
                    file.Upload(History, useCompression);
                    lock (uploaded) {
                        uploaded.Add(file);
                    }
                }
            }
            catch (Exception ex) {
                Logger.Error(LocalizedStrings.Messages.UploadFailedFormat(), (object)ex);
            }
        });
        Logger.Trace(LocalizedStrings.Messages.UploadedFilesFormat(), uploaded.Count);
        // Removed after the parallel loop, under the same lock as the adds.
        lock (sqlOperations) {
            for (var i = 0; i < uploaded.Count; i++) {
                sqlOperations.Remove(uploaded[i]);
            }
        }
    }

    public override void RunParallelJob(string backupTypeName) {
        // Enum.Parse is case-sensitive here and throws for a name that is not a BackupType member.
        StartParallelBackup((BackupType)Enum.Parse(typeof(BackupType), backupTypeName));
    }

    /// <summary>
    /// Starts a parallel backup of the given type on the shared task tracker and returns without
    /// waiting. It needs Backup to have set taskTracker, sqlServer, mDatabases and instance first.
    /// </summary>
    private void StartParallelBackup(BackupType type) {
        // Checking and setting the flag under one lock makes a second request log and return while
        // a parallel job is still active.
        lock (taskTracker) {
            if (parallelJobRunning) {
                Logger.Debug(LocalizedStrings.Messages.ParallelJobRunningFormat(), type);
                return;
            }
            parallelJobRunning = true;
        }

        var cancelable = new CancelableHandle();
        BackupFileSettings options = CreateBackupOptions();
        options.IsSimple = true;
        bool useCompression = mBackupDatabasePlan.UseCompression && sqlServer.SupportsCompression;

        taskTracker.StartTask(() => {
            try {
                try {
                    Logger.Info((object)(LocalizedStrings.Messages.StartedParallelBackupPrefix() + type));
                    using (new CancelLink(cancelable, CancelToken)) {
                        // The parallel flag makes RunBackup skip databases that have no full
                        // history, skip the missed-version check and tag its items as parallel.
                        RunBackup(mDatabases, options, useCompression, instance, type, true, cancelable);
                        ByteEncoder.ThrowIfCancelled(cancelable);
                    }
                    Thread.Sleep(1500);
                    // Uploads only the items this parallel job tagged, so main-job items wait for
                    // the main run's own upload pass.
                    UploadPendingFiles(useCompression, true);
                    Logger.Info((object)LocalizedStrings.Messages.ParallelBackupFinished());
                }
                catch (Exception ex) {
                    Logger.Error((object)LocalizedStrings.Messages.ParallelBackupFailed());
                    Logger.Error((object)ex.Message, ex);
                }
            }
            finally {
                // The flag is cleared whether the job succeeded, failed or was cancelled, so later
                // parallel requests can start.
                lock (taskTracker) {
                    parallelJobRunning = false;
                }
            }
        }, cancelable);
    }

    /// <summary>
    /// Finds the versions the retention policy lets go and queues them as delete operations; it
    /// does nothing before Backup has loaded the instance history and the database list.
    /// </summary>
    protected override void PrepareDeletes(ProcessingArgs args) {
        if (instance == null || mDatabases == null) return;

        Transfer.Reset();
        int filesToDeleteCount = 0;

        var result = FindFilesForDelete(instance, mDatabases, PlanConnection, mBackupDatabasePlan.GetRetentionPolicy());

        // For hybrid plans the cloud copy is checked as well. History's destination is switched to
        // the cloud connection during the scan and restored in finally, even if the scan throws.
        if (Plan().IsHybrid()) {
            Transfer.Reset();
            var prevConnection = History.GetDestinationId(PlanConnection);
            try {
                var cloudConnection = Plan().GetActualHybridConnection();
                var cloudProvider = HistoryStore.Create(cloudConnection, true);
                var cloudInstance = cloudProvider.GetInstanceHistory(mBackupDatabasePlan.InstanceName);
                var cloudDestination = History.GetDestinationId(cloudConnection);
                History.SetDestinationId(cloudDestination);
                var cloudResult = FindFilesForDelete(cloudInstance, mDatabases, cloudConnection, mBackupDatabasePlan);
                result.AddRange(cloudResult);
            }
            finally {
                History.SetDestinationId(prevConnection);
            }
        }

        filesToDeleteCount = result.Count;
        Status().FilesToDeleteCount = filesToDeleteCount;
        Logger.Info(LocalizedStrings.Messages.FilesToDeleteFormat(), filesToDeleteCount);

        EnqueueOperations(args, new List<BackupItem>(result));
    }

    /// <summary>
    /// Runs the retention check on the history of each listed database and collects every delete
    /// operation the checker reports through its handler. A database with no history adds nothing.
    /// </summary>
    private List<DeleteOperation> FindFilesForDelete(InstanceHistory instanceHistory, List<SqlDatabase> dbs, BaseConnection connection, RetentionPolicy bp)
    {
        DatabaseHistory history;
        var result = new List<DeleteOperation>();
        var retentionChecker = new RetentionChecker(bp, connection);
        retentionChecker.AddFileFoundHandler((s, oe) => result.Add(oe.Params));
        foreach (var candidate in dbs)
        {
            history = instanceHistory.GetDatabaseHistory(candidate.Name);
            if (history != null)
            {
                retentionChecker.Check(history);
            }
        }

        return result;
    }

    /// <summary>
    /// Every SQL backup item that passes through here is also queued in sqlOperations for
    /// UploadPendingFiles. BackupFileWriter items get the import status as DesirableResult when
    /// there is one, and then the base check runs.
    /// </summary>
    protected override void CheckFileSizeLimit(BackupItem operation) {
        if (operation is SqlBackupFile) {
            string desirableResult = base.GetImportStatus(this.mBackupDatabasePlan);

            if (operation is BackupFileWriter && !String.IsNullOrEmpty(desirableResult))
                ((BackupFileWriter)operation).DesirableResult = desirableResult;

            lock (sqlOperations) {
                sqlOperations.Add(operation as SqlBackupFile);
            }
        }
        base.CheckFileSizeLimit(operation);
    }

    /// <summary>
    /// Replaces the base tracker so that expected SQL failures are counted by category rather than
    /// as plain errors.
    /// </summary>
    protected override EngineErrorTracker CreateErrorTracker() {
        return new ErrorCounter();
    }

    /// <summary>
    /// Precedence is fixed: a missing database gives Warning, then counted errors give Failed, then
    /// missed backups, recovery model, database state and temp space give Warning, in that order.
    /// For example, a missing database plus three counted errors still ends as Warning.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool planIsCancelled, out BaseError error) {
        error = null;
        ErrorCounter counters = (ErrorCounter)EnsureErrorTracker();
        if (databaseNotFound) {
            error = new GeneralError(Resources.strErrorOneOrMoreDatabaseNotFound);
            return ExecutionStatus.Warning;
        }

        if (mErrorCount > 0) {
            if (planIsCancelled) {
                Logger.Error(LocalizedStrings.Messages.FailedCountOnCancelFormat(), mErrorCount);
            }
            // Failed can come back with a null error when the saved message is empty.
            if (!(string.IsNullOrEmpty(mErrorMessage))) {
                error = new ExpectedError(mErrorMessage);
            }
            return ExecutionStatus.Failed;
        }

        if (counters.MissedBackupCount > 0) {
            error = new ExpectedError(ErrorMessageFactory.GetMessage());
            return ExecutionStatus.Warning;
        }

        if (counters.InvalidRecoveryModelCount > 0) {
            error = new ExpectedError(string.Format(LocalizedStrings.Messages.InvalidRecoveryModelErrorFormat(), counters.InvalidRecoveryModelCount));
            return ExecutionStatus.Warning;
        }

        if (counters.InvalidDatabaseStateCount > 0) {
            error = new ExpectedError(string.Format(LocalizedStrings.Messages.InvalidDatabaseStateErrorFormat(), counters.InvalidDatabaseStateCount));
            return ExecutionStatus.Warning;
        }

        if (counters.NotEnoughSpaceCount > 0) {
            error = new NotEnoughSpaceInTempError(Resources.strErrorNotEnoughSpaceInTemp);
            return ExecutionStatus.Warning;
        }

        return base.ResolveFinalStatus(planIsCancelled, out error);
    }

    internal override void Interrupt(EngineInterruptedReason reason)
    {
        // Under StatusLock only the first interrupt reaches the base, so a later reason cannot
        // overwrite the first.
        lock (StatusLock)
        {
            if (IsInterrupted)
            {
                return;
            }

            base.Interrupt(reason);
        }
    }

    /// <summary>
    /// Builds the client notification from the SQL items known to the upload manager, plus counts
    /// and instance details. When the proxy returns false, an error is logged only if the
    /// notification was meant for the end user.
    /// </summary>
    protected override void SendCommonFinishedNotification() {
        List<DatabaseBackupResult> list = new List<DatabaseBackupResult>();
        if (UploadManager != null)
        {
            foreach (BackupItem fo in UploadManager.GetOperations())
            {
                if (fo is SqlBackupFile)
                {
                    // The result is built without a size, so the size the mapping copies is
                    // whatever DatabaseBackupResult holds by default.
                    list.Add(new DatabaseBackupResult() { DatabaseName = ((SqlBackupFile)fo).DatabaseName, BackupType = ((SqlBackupFile)fo).BackupType, BackupTime = fo.BackupTime, Status = fo.Status, Message = ((SqlBackupFile)fo).Message });
                }
            }
        }

        List<SG.SQLDatabaseBackupInfo> databaseInfos = new List<SG.SQLDatabaseBackupInfo>();
        foreach (DatabaseBackupResult v in list)
        {
            databaseInfos.Add(SQLOperationInfoToSGOperationInfo(v));
        }

        SG.BackupNotificationSQLServer notification = new SG.BackupNotificationSQLServer();
        FillClientNotification(notification);
        notification.Databases = databaseInfos.ToArray();
        notification.DatabasesCopied = Status().UploadedDatabaseCount;
        notification.DatabasesFailed = Status().TotalFailedFileCount;
        // Scanned counts backup attempts, including skipped parallel repeats, so it can differ
        // from the copied and failed totals.
        notification.DatabasesScanned = dbScannedCount;
        notification.InstanceName = mBackupDatabasePlan.InstanceName;
        notification.SqlVersion = sqlVersion;

        if (!TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy.BackupSQLNotification(notification, CancelToken) && notification.SendNotificationToEndUser) {
            Logger.Error(LocalizedStrings.Messages.EmailNotSent());
        }
    }

    protected override SG.BackupObjectTypes GetBackupObjectType() {
        return SG.BackupObjectTypes.SQL;
    }

    /// <summary>
    /// Same collection as above, mapped to the web-service types and sent through Notification.
    /// </summary>
    protected override void SendEmailNotification() {
        List<DatabaseBackupResult> fileOperationData = new List<DatabaseBackupResult>();
        if (UploadManager != null)
        {
            foreach (BackupItem fo in UploadManager.GetOperations())
            {
                if (fo is SqlBackupFile)
                {
                    fileOperationData.Add(new DatabaseBackupResult() { DatabaseName = ((SqlBackupFile)fo).DatabaseName, BackupType = ((SqlBackupFile)fo).BackupType, BackupTime = fo.BackupTime, Status = fo.Status, Message = ((SqlBackupFile)fo).Message });
                }
            }
        }

        List<WebService.SQLDatabaseBackupInfo> databaseInfos = new List<WebService.SQLDatabaseBackupInfo>();
        foreach (DatabaseBackupResult v in fileOperationData)
        {
            databaseInfos.Add(SQLOperationInfoToWebServiceOperationInfo(v));
        }

        WebService.BackupNotificationSQLServer notification = new WebService.BackupNotificationSQLServer();
        this.FillWebNotification(notification);
        notification.Databases = databaseInfos.ToArray();
        notification.DatabasesCopied = Status().UploadedDatabaseCount;
        notification.DatabasesFailed = Status().TotalFailedFileCount;
        notification.DatabasesScanned = this.dbScannedCount;
        notification.InstanceName = this.mBackupDatabasePlan.InstanceName;
        notification.SqlVersion = this.sqlVersion;
        notification.BackupObjectType = WebService.BackupObjectTypes.SQL;
        Notification.BackupSQLNotification(notification);
    }

    /// <summary>
    /// Same collection again, passed to the report client as an SMTP database report.
    /// </summary>
    protected override void SendSmtpNotification() {
        List<DatabaseBackupResult> fileOperationData = new List<DatabaseBackupResult>();
        if (UploadManager != null)
        {
            foreach (BackupItem fo in UploadManager.GetOperations())
            {
                if (fo is SqlBackupFile)
                {
                    fileOperationData.Add(new DatabaseBackupResult() { DatabaseName = ((SqlBackupFile)fo).DatabaseName, BackupType = ((SqlBackupFile)fo).BackupType, BackupTime = fo.BackupTime, Status = fo.Status, Message = ((SqlBackupFile)fo).Message });
                }
            }
        }

        BackupReportClient report = BuildReport();
        report.SendDatabaseReport(mBackupDatabasePlan.InstanceName, sqlVersion, dbScannedCount, Status().UploadedDatabaseCount, Status().TotalFailedFileCount, fileOperationData);
    }

    /// <summary>
    /// Builds the plain-text event log summary. The user name and email lines appear only when set,
    /// and each pre or post action appears only when it is enabled and has run; a blank line
    /// follows the actions only when at least one was written.
    /// </summary>
    protected override string GetEventLogMessage() {
        var sb = new StringBuilder();

        sb.Append(LocalizedStrings.Messages.SummaryFrom());
        sb.Append(EngineSettings.ProductName);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.ProductVersionCaption());
        sb.Append(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.ConnectionNameCaption());
        sb.Append(Plan().Name);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.BackupPathCaption());
        sb.Append(Plan().GetActualConnection().BackupPath);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.BucketCaption());
        sb.Append(Plan().GetActualConnection().Bucket);
        sb.Append(Environment.NewLine);

        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.ElapsedTimeCaption());
        sb.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        sb.Append(Environment.NewLine);

        if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName)) {
            sb.Append(LocalizedStrings.Messages.UserNameCaption());
            sb.Append(EngineSettings.Instance.NotificationSettings.UserName);
            sb.Append(Environment.NewLine);
        }

        if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email)) {
            sb.Append(LocalizedStrings.Messages.EmailCaption());
            sb.Append(EngineSettings.Instance.NotificationSettings.Email);
            sb.Append(Environment.NewLine);
        }

        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.BackedUpDatabasesCaption());
        sb.Append(mBackedUpCount);
        sb.Append(Environment.NewLine);
        sb.Append(LocalizedStrings.Messages.CopiedFilesCaption());
        sb.Append(Status().TotalUploadedFileCount);
        sb.Append(Environment.NewLine);
        sb.Append(LocalizedStrings.Messages.FailedFilesCaption());
        sb.Append(Status().TotalFailedFileCount);
        sb.Append(Environment.NewLine);
        sb.Append(LocalizedStrings.Messages.DeletedFilesCaption());
        sb.Append(Status().TotalDeletedFileCount);
        sb.Append(Environment.NewLine);

        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.CopiedSizeCaption());
        sb.Append(Status().TotalUploadedFileSize);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.StorageCaption());
        sb.Append(GetBackupStatusText());
        sb.Append(Environment.NewLine);

        sb.Append(Environment.NewLine);

        if (Plan().Actions != null) {
            bool separator = false;
            if (Plan().Actions.Pre != null && Plan().Actions.Pre.Enabled && Plan().Actions.Pre.Executed) {
                sb.AppendFormat(LocalizedStrings.Messages.PreActionFormat(), Plan().Actions.Pre.CommandLine);
                sb.Append(Environment.NewLine);
                sb.AppendFormat(LocalizedStrings.Messages.PreActionStatusFormat(), Plan().Actions.Pre.Failed ? LocalizedStrings.Messages.Failed() : LocalizedStrings.Messages.Succeeded());
                sb.Append(Environment.NewLine);
                separator = true;
            }

            if (Plan().Actions.Post != null && Plan().Actions.Post.Enabled && Plan().Actions.Post.Executed) {
                sb.AppendFormat(LocalizedStrings.Messages.PostActionFormat(), Plan().Actions.Post.CommandLine);
                sb.Append(Environment.NewLine);
                sb.AppendFormat(LocalizedStrings.Messages.PostActionStatusFormat(), Plan().Actions.Post.Failed ? LocalizedStrings.Messages.Failed() : LocalizedStrings.Messages.Succeeded());
                sb.Append(Environment.NewLine);
                separator = true;
            }

            if (separator) {
                sb.Append(Environment.NewLine);
            }
        }

        return sb.ToString();
    }

    #endregion

    #region Private methods

    /// <summary>
    /// Maps a result to the client types. Skipped counts as Failed, None and DataProgress map to
    /// None, and any unlisted backup type or status throws ArgumentOutOfRangeException.
    /// </summary>
    private static SG.SQLDatabaseBackupInfo SQLOperationInfoToSGOperationInfo(DatabaseBackupResult s)
    {
        SG.SQLDatabaseBackupInfo result = new SG.SQLDatabaseBackupInfo();
        switch (s.BackupType)
        {
            case BackupType.Full:
                result.BackupType = SG.SQLBackupType.Full;
                break;

            case BackupType.Differential:
                result.BackupType = SG.SQLBackupType.Differential;
                break;

            case BackupType.LogTransaction:
                result.BackupType = SG.SQLBackupType.LogTransaction;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        result.DatabaseName = s.DatabaseName;
        result.Message = s.Message;

        switch (s.Status)
        {
            case OperationStatus.None:
            case OperationStatus.DataProgress:
                result.Result = SG.ActionCommandResult.None;
                break;

            case OperationStatus.Complete:
                result.Result = SG.ActionCommandResult.Success;
                break;

            case OperationStatus.Failed:
                result.Result = SG.ActionCommandResult.Failed;
                break;

            case OperationStatus.Skipped:
                result.Result = SG.ActionCommandResult.Failed;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        result.Size = s.Size;
        return result;
    }

    /// <summary>
    /// The same mapping as above, producing the web-service types.
    /// </summary>
    private static WebService.SQLDatabaseBackupInfo SQLOperationInfoToWebServiceOperationInfo(DatabaseBackupResult s)
    {
        WebService.SQLDatabaseBackupInfo result = new WebService.SQLDatabaseBackupInfo();
        switch (s.BackupType)
        {
            case BackupType.Full:
                result.BackupType = WebService.SQLBackupType.Full;
                break;

            case BackupType.Differential:
                result.BackupType = WebService.SQLBackupType.Differential;
                break;

            case BackupType.LogTransaction:
                result.BackupType = WebService.SQLBackupType.LogTransaction;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        result.DatabaseName = s.DatabaseName;
        result.Message = s.Message;

        switch (s.Status)
        {
            case OperationStatus.None:
            case OperationStatus.DataProgress:
                result.Result = WebService.ActionCommandResult.None;
                break;

            case OperationStatus.Complete:
                result.Result = WebService.ActionCommandResult.Success;
                break;

            case OperationStatus.Failed:
                result.Result = WebService.ActionCommandResult.Failed;
                break;

            case OperationStatus.Skipped:
                result.Result = WebService.ActionCommandResult.Failed;
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
        result.Size = s.Size;
        return result;
    }

    private static bool IsUserDatabase(SqlDatabase x) {
        return !x.IsSystem;
    }

    private static bool IsSystemDatabase(SqlDatabase x) {
        return x.IsSystem;
    }

    #endregion

    /// <summary>
    /// The first matching category counts a failed item and stops there, so that item is not passed
    /// to the base tracker; for example, a failed item carrying MissedBackupException raises
    /// MissedBackupCount only.
    /// </summary>
    private class ErrorCounter : EngineErrorTracker {
        /// <summary>
        /// Kept apart from the base counters; ResolveFinalStatus reads them after its cast to
        /// ErrorCounter.
        /// </summary>
        public int InvalidDatabaseStateCount { get; private set; }

        public int InvalidRecoveryModelCount { get; private set; }

        public int MissedBackupCount { get; private set; }

        public int NotEnoughSpaceCount { get; private set; }

        public override void HandleOperationResult(BackupItem item, EngineInterruptedReason reason) {
            // Items that did not fail, or failed without an exception, always go to the base
            // tracker.
            if (item.Status == OperationStatus.Failed && item.Error != null) {
                int hr = Marshal.GetHRForException(item.Error);
                if (item.Error is InvalidDatabaseStateException) {
                    InvalidDatabaseStateCount++;
                    return;
                }
                if (item.Error is InvalidRecoveryModelException) {
                    InvalidRecoveryModelCount++;
                    return;
                }
                if (item.Error is MissedBackupException) {
                    MissedBackupCount++;
                    return;
                }
                // Uses the same disk-full and temp-space test as RunBackup, so both count the same
                // failures as lack of space.
                if (item.Error is System.IO.IOException && hr == ER_DISK_FULL || item.Error is SqlNotEnoughSpaceInTempException) {
                    NotEnoughSpaceCount++;
                    return;
                }
            }
            base.HandleOperationResult(item, reason);
        }
    }
}
