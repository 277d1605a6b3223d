/*
 * Checks a storage connection by comparing its current history database with the old history data
 * kept for it, matching folders and files by ID and recording each difference as an
 * OperationReport. RunBackupWork first refuses to run while another plan on the same connection
 * holds its running mutex. Otherwise it loads the database with a progress handler that feeds the
 * plan status, compares the two history trees recursively, turns the issues the database util
 * collects into warning reports and writes an info summary. ResolveFinalStatus combines the base
 * status with failed files, collected issues and the blocking-plan flag. Interruption is checked
 * at each level and ends the work with OperationCanceledException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Client.SG.MBS;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Base.Exceptions;

/// <summary>
/// Engine for consistency check
/// </summary>
internal class ConsistencyCheckEngine:
    BackupRunner2
{
    /// <summary>
    /// Result of comparing two folders' direct files: LeftOnly holds files found only in the first
    /// folder, RightOnly those found only in the second, and Pairs the files present in both,
    /// matched by ID.
    /// </summary>
    private class FileDiffSet<TItem> where TItem: BackupVersionBase
    {
        public readonly IList<TItem> LeftOnly;
        public readonly IList<TItem> RightOnly;
        public readonly IList<Tuple<TItem, TItem>> Pairs;

        public FileDiffSet()
        {
            LeftOnly = new List<TItem>();
            RightOnly = new List<TItem>();
            Pairs = new List<Tuple<TItem, TItem>>();
        }
    }

    /// <summary>
    /// Chooses which FileDiffSet list _compareFilesFromFolder fills with unmatched files.
    /// </summary>
    private enum ComparisonSide
    {
        Left,
        Right,
    }

    /// <summary>
    /// Stays null when the run is interrupted before the database step, so the later steps check it
    /// for null.
    /// </summary>
    private HistoryDatabaseUtil _historyDatabaseUtil;
    /// <summary>
    /// A non-empty value makes ResolveFinalStatus return Warning with this text as the error.
    /// </summary>
    private string _errorAfterWorkCompleted;
    private bool _otherBackupPlanIsRunningOnTheSameConnection;
    /// <summary>
    /// Counts matched file pairs already visited; shown in the status description during the
    /// comparison.
    /// </summary>
    private int _checkedFileCount;

    #region override members

    protected override bool IsNotificationAllowed
    {
        get { return false; }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="in_consistencyCheckPlan"></param>
    public ConsistencyCheckEngine(ConsistencyCheckPlan in_consistencyCheckPlan)
        : base(in_consistencyCheckPlan)
    {
        // The constructor gives the engine its own PlanStatus, has invalid keys ignored, and
        // applies the plan's encryption password when one is set, all before any run starts.
        SetStatus(new PlanStatus(in_consistencyCheckPlan.ID));
        Status().SetEngineMode();

        EncryptionKeyStore.SetIgnoreInvalidKey(true);
        if (!string.IsNullOrEmpty(in_consistencyCheckPlan.EncryptionPassword))
            EncryptionKeyStore.SetPassword(in_consistencyCheckPlan.EncryptionPassword);
    }

    protected override void RunBackupWork()
    {
        // A plan counts as sharing the connection when its ConnectionID equals this plan's, or,
        // for a BaseBackupPlan, when its HybridID does.
        foreach (BasePlan backupPlan in LicenseValidator.F())
        {
            var hasSameConnection = Plan().ConnectionID == backupPlan.ConnectionID;
            if (!hasSameConnection)
            {
                var baseBackupPlan = backupPlan as BaseBackupPlan;
                if (baseBackupPlan != null)
                    hasSameConnection = baseBackupPlan.HybridID == Plan().ConnectionID;
            }

            // This plan itself is skipped by ID; the first other plan on the same connection whose
            // running mutex is locked ends the work before the database is touched, and the flag
            // set here is later turned into the stopped status.
            if (Plan().ID != backupPlan.ID
                && hasSameConnection
                && MutexHelper.IsLocked(backupPlan.GetPlanIsRunningMutexPath()))
            {
                Logger.Error(LocalizedStrings.Messages.Ee(), backupPlan.Name);
                _otherBackupPlanIsRunningOnTheSameConnection = true;
                return;
            }
        }

        Logger.Info((object)LocalizedStrings.Messages.EF());
        HistoryDatabaseUtil.AddProgressHandler(new EventHandler<ProgressArgs>(_onGetAllFilesProgress));

        var startTime = DateTime.Now;
        // Reset on every run so a message from an earlier run cannot leak into this run's final
        // status.
        _errorAfterWorkCompleted = string.Empty;

        // database.
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            Logger.Info((object)LocalizedStrings.Messages.y());
            // create database.
            SqliteDatabaseAccessor.GetDatabaseUtil(PlanConnection, null, false);
            // The connection's database is prepared by the previous call before this util is
            // created, and the util then hands each HistoryDatabase to _onGetAllFilesFileSafe.
            _historyDatabaseUtil = new HistoryDatabaseUtil(PlanConnection, null);

            // get all files.
            try
            {
                // A failure is logged, recorded as an Error report and rethrown to the caller.
                _historyDatabaseUtil.A(new Action<HistoryDatabase>(_onGetAllFilesFileSafe), null, false);
            }
            catch (Exception e)
            {
                Logger.Error((object)LocalizedStrings.Messages.Ef(), e);
                InsertLog(e.Message, String.Empty, 0, DateTime.UtcNow, 0, OperationResult.Error);
                throw;
            }
        }

        // get not found files.
        if (_historyDatabaseUtil != null && _historyDatabaseUtil.GetIssues().Count > 0)
        {
            // Each issue report gets its own log time, one second after the previous: three issues
            // starting at 10:00:00 are dated 10:00:00, 10:00:01 and 10:00:02, so they keep their
            // order.
            var currentDateTime = DateTime.Now;
            foreach (ConsistencyIssue hashesFileNotFoundData in _historyDatabaseUtil.GetIssues())
            {
                InsertLog(hashesFileNotFoundData.GetMessage(), hashesFileNotFoundData.GetPath(), 0, hashesFileNotFoundData.GetDate(), 0,
                    OperationResult.Warning, currentDateTime);
                currentDateTime = currentDateTime.AddSeconds(1);
            }
            // Any collected issue puts this text in _errorAfterWorkCompleted, which makes the
            // final status a Warning.
            _errorAfterWorkCompleted += Resources.str_ConsistencyCheckPlanNotFoundFiles;
        }
  
        // Elapsed whole seconds; checked makes a value beyond int range throw instead of wrapping.
        var actionTime = checked((int)(DateTime.Now - startTime).TotalSeconds);

        // create report
        BaseError error;
        // Passing false keeps ResolveFinalStatus from logging here; the summary report is only
        // written when the resolved status is Success, so any failed file or collected issue skips
        // it.
        if (ResolveFinalStatus(false, out error) == ExecutionStatus.Success)
        {
            long storageUsage = 0;

            // storageUsage stays 0 when the database step never ran.
            if (_historyDatabaseUtil != null)
            {
                _historyDatabaseUtil.GetFileCount();
                storageUsage = _historyDatabaseUtil.GetDataSize();
            }

            InsertLog(_errorAfterWorkCompleted,
                string.Format(Resources.ConsistencyCheck_HistoryRecordFileName, PlanConnection.DisplayName),
                actionTime, DateTime.UtcNow, storageUsage, OperationResult.Info);
        }

        Logger.Info((object)LocalizedStrings.Messages.EG());
    }

    /// <summary>
    /// Unless the base reports an interruption, the first matching case wins: a collected issue
    /// message gives Warning with that text, else a failed file count above 0 gives Warning with a
    /// generic message, else a blocking plan gives the stopped status with an ExpectedError,
    /// returned at once. Otherwise the base status is kept. catchErrors only controls logging in
    /// the two warning cases.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool catchErrors, out BaseError out_error)
    {
        ExecutionStatus ret = base.ResolveFinalStatus(catchErrors, out out_error);
        if (ExecutionStatus.backupIsInterrupted != ret)
        {
            if (!string.IsNullOrEmpty(_errorAfterWorkCompleted))
            {
                ret = ExecutionStatus.Warning;
                var errorMessage = _errorAfterWorkCompleted;
                out_error = new GeneralError(errorMessage);
                if (catchErrors)
                {
                    Logger.Error((object)errorMessage);
                }
            }
            else if(Status().FailedFileCount > 0)
            {
                ret = ExecutionStatus.Warning;
                var errorMessage = LocalizedStrings.Messages.Eg();
                out_error = new GeneralError(errorMessage);
                if (catchErrors)
                {
                    Logger.Error((object)errorMessage);
                }
            }
            else if (_otherBackupPlanIsRunningOnTheSameConnection)
            {
                var expectedErrorMessage = LocalizedStrings.Messages.EH();
                out_error = new ExpectedError(expectedErrorMessage);
                return ExecutionStatus.backupAasStoppedBecauseOfOtherReason;
            }
        }

        return ret;
    }

    /// <summary>
    /// Builds one HistoryComparer over the given current database and one over the connection's old
    /// history data, turns each into a HistoryTree and compares them. When the run is already
    /// interrupted it throws OperationCanceledException without opening either.
    /// </summary>
    private void _onGetAllFilesFile(HistoryDatabase in_file)
    {
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            // open database. 
            HistoryComparer databaseUtil = new HistoryComparer(PlanConnection, in_file);
            // The same include flags are set on both comparers, so both trees are built over the
            // same kinds of entries and differences come from the data and not from the filters.
            databaseUtil.SetIncludeAccountId(true);
            databaseUtil.SetIncludeBackupId(true);
            databaseUtil.SetIncludeRestore(true);
            databaseUtil.SetIncludeDir(true);
            databaseUtil.SetIncludeFile(true);
            databaseUtil.SetIncludeWithDeletedStatus(true);
            databaseUtil.SetIsPeriodUnion(true);
            HistoryDatabase oldHistoryDatabase = SqliteDatabaseAccessor.GetDataBaseUtilWithOldHistoryData(PlanConnection);
            HistoryComparer databaseUtilFromHistory = new HistoryComparer(PlanConnection, oldHistoryDatabase);
            databaseUtilFromHistory.SetIncludeAccountId(true);
            databaseUtilFromHistory.SetIncludeBackupId(true);
            databaseUtilFromHistory.SetIncludeRestore(true);
            databaseUtilFromHistory.SetIncludeDir(true);
            databaseUtilFromHistory.SetIncludeFile(true);
            databaseUtilFromHistory.SetIncludeWithDeletedStatus(true);
            databaseUtilFromHistory.SetIsPeriodUnion(true);

            // compare logs.
            HistoryTree currentFiles = databaseUtil.GetHistoryTree();
            HistoryTree oldFiles = databaseUtilFromHistory.GetHistoryTree();
            Logger.Info((object)LocalizedStrings.Messages.Eh());
            // Current storage data is the first argument and the old history the second; the
            // comparison reports depend on that order.
            _compareHistoryData(currentFiles, oldFiles);
            return;
        }

        Logger.Info((object)LocalizedStrings.Messages.EI());
        throw new OperationCanceledException();
    }

    /// <summary>
    /// Records the failure as an Error report before rethrowing, so an exception from the callback
    /// still leaves an entry in the reports.
    /// </summary>
    private void _onGetAllFilesFileSafe(HistoryDatabase in_file)
    {
        try
        {
            _onGetAllFilesFile(in_file);
        }
        catch (Exception e)
        {
            Logger.Error((object)LocalizedStrings.Messages.EO(), e);
            InsertLog(e.Message, String.Empty, 0, DateTime.UtcNow, 0, OperationResult.Error);
            throw;
        }
    }

    /// <summary>
    /// On the first progress call, and whenever the mode has changed, the status is switched to
    /// CollectFiles; every call then copies the database's file count and data size into all the
    /// status counters and saves.
    /// </summary>
    private void _onGetAllFilesProgress(object sender, ProgressArgs e)
    {
        if (Status().Mode != ExecutionStatus.CollectFiles)
        {
            Logger.Info((object)LocalizedStrings.Messages.x());
            Status().Save(ExecutionStatus.CollectFiles);
        }

        // checked makes a file count above int.MaxValue throw instead of storing a wrapped value.
        Status().ScannedFileCount = Status().UploadedFileCount = Status().TotalFileCount = Status().FileCount = checked((int)_historyDatabaseUtil.GetFileCount());
        Status().DataSize = Status().ScannedFileSize = Status().TotalDataSize = Status().UploadedFileSize = _historyDatabaseUtil.GetDataSize();
        Status().Description = e.GetDescription();
        Status().Progress = e.GetProgress();
        Status().Save();

        // Setting the flag asks the database util to stop loading once the run has been
        // interrupted.
        if (InterruptedReason != EngineInterruptedReason.None)
            e.SetCancelRequested(true);
    }

    /// <summary>
    /// Walks the two trees folder by folder, matching by folder ID. A current folder with a match
    /// has its files compared and is recursed into; one without a match has every file in its
    /// subtree reported as extra with Info, without touching the failed count. A second pass
    /// reports each file under an old folder missing from the current tree as an Error and counts
    /// it as failed.
    /// </summary>
    private void _compareHistoryData(HistoryTree in_currentHistoryData, HistoryTree in_oldHistoryData)
    {
        if (InterruptedReason != EngineInterruptedReason.None)
            throw new OperationCanceledException();

        foreach (HistoryTree currentFolder in in_currentHistoryData.GetFolders())
        {
            // If the oldHistoryData has a folder with the same id as the currentDatabase, compare the files of these folders
            var oldFolder = in_oldHistoryData.FindFolder(currentFolder.GetId());
            // Only matched folders are recursed into; the subtree of an unmatched folder is
            // reported in one go below.
            if (oldFolder != null)
            {
                // Get all files from the current and the old folder
                var compareResult = _compareFiles(currentFolder, oldFolder);

                // process error
                _logExtraFiles(compareResult.LeftOnly, true);
                _logExtraFiles(compareResult.RightOnly, false);
                _compareMatchedFiles(compareResult.Pairs);

                // compare folders id-s
                _compareHistoryData(currentFolder, oldFolder);
                continue;
            }

            // Extra files are informational only: they add no failed or total count.
            Logger.Warn((object)(LocalizedStrings.Messages.Ei() + currentFolder.GetName()));
            // No Folder with current name in list of files from history.
            // Trigger error for all files and subfolders.
            var missingFiles = _getHistoryFolderElements(currentFolder);
            foreach (BackupFileEntry historyItem in missingFiles)
            {
                var errorMessage = Resources.error_Extra_file_was_found_in_backup_storage_;
                BackupVersion version = historyItem.GetLatestVersion();
                Logger.Warn((object)(errorMessage + LocalizedStrings.Messages.EJ() + historyItem.HistoryPath));
                InsertLog(errorMessage, historyItem.HistoryPath, 0, version.ModifyDateUTC, version.CompressedSize, OperationResult.Info);
            }
        }
        
        // This pass finds old folders with no current counterpart, which the first pass cannot
        // see.
        foreach (HistoryTree old_folder in in_oldHistoryData.GetFolders())
        {
            // The report folder, compared by exact ordinal name, is never reported as missing.
            if (string.CompareOrdinal(old_folder.GetName(), HistoryPathHelper.ReportFolderName) != 0)
            {
                var currentHistoryData = in_currentHistoryData.FindFolder(old_folder.GetId());
                if (currentHistoryData == null)
                {
                    Logger.Warn((object)(LocalizedStrings.Messages.Ej() + old_folder.HistoryPath));
                    var missingFiles = _getHistoryFolderElements(old_folder);
                    foreach (BackupFileEntry historyItem in missingFiles)
                    {
                        BackupVersion version = historyItem.GetLatestVersion();
                        InsertLog(Resources.error_Missing_file_in_backup_storage, historyItem.HistoryPath, 0, version.ModifyDateUTC, version.CompressedSize, OperationResult.Error);
                        _addNonMatchedFilesToBackupStatistics();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects every file under a folder depth first into one list: a folder with file a1 and
    /// subfolder B holding b1 yields [a1, b1].
    /// </summary>
    private IEnumerable<BackupFileEntry> _getHistoryFolderElements(
        HistoryTree in_folder,
        List<BackupFileEntry> in_current_list = null)
    {
        var returnList = in_current_list ?? new List<BackupFileEntry>();
        // Add files to list
        foreach (BackupFileEntry currentFile in in_folder.GetFiles())
        {
            returnList.Add(currentFile);
        }
        foreach (HistoryTree folder in in_folder.GetFolders())
        {
            // The recursive call's return value is not needed because it appends to the same list
            // passed in.
            _getHistoryFolderElements(folder, returnList);
        }
        return returnList;
    }

    /// <summary>
    /// Each unmatched missing file adds one to both FailedFileCount and TotalFileCount; checked
    /// arithmetic throws on overflow.
    /// </summary>
    private void _addNonMatchedFilesToBackupStatistics()
    {
        Status().FailedFileCount = checked(Status().FailedFileCount + 1);
        Status().TotalFileCount = checked(Status().TotalFileCount + 1);
    }

    /// <summary>
    /// isMissingError true is used for LeftOnly files, present only in current storage, which are
    /// reported as extra with Info; false is used for RightOnly files, present only in old history,
    /// which are reported as missing with Error and counted as failed.
    /// </summary>
    private void _logExtraFiles(IList<BackupFileEntry> in_files, bool isMissingError)
    {
        if (in_files.Count > 0)
        {
            foreach (var fileInfo in in_files)
            {

                if (isMissingError)
                {
                    InsertLog(Resources.error_Extra_file_was_found_in_backup_storage_, fileInfo.HistoryPath, 0, fileInfo.GetLatestVersion().ModifyDateUTC, fileInfo.GetLatestVersion().CompressedSize, OperationResult.Info);

                    Logger.Warn(LocalizedStrings.Messages.EK() + fileInfo.GetName());
                }
                else
                {
                    InsertLog(Resources.error_Missing_file_in_backup_storage, fileInfo.HistoryPath, 0, fileInfo.GetLatestVersion().ModifyDateUTC, fileInfo.GetLatestVersion().CompressedSize, OperationResult.Error);
                    Logger.Warn((object)(LocalizedStrings.Messages.Ek() + fileInfo.GetName()));
                    _addNonMatchedFilesToBackupStatistics();
                }
            }
        }
    }

    /// <summary>
    /// Item1 of each pair is the current-storage entry and Item2 the old-history entry. Every pair
    /// adds exactly one to _checkedFileCount. A missing latest version on either side only logs a
    /// warning; a differing modify date gives an Error report without a failed count; otherwise a
    /// differing compressed size gives an Error report and a failed count. The date is checked
    /// first, so a pair differing in both gets only the date report.
    /// </summary>
    private void _compareMatchedFiles(IEnumerable<Tuple<BackupFileEntry, BackupFileEntry>> in_files)
    {
        BackupFileEntry previousErrorFile = null;
        foreach (var infoPair in in_files)
        {
            // The description is refreshed before the counter moves, so the first pair shows 0
            // checked files.
            _updateStatusInfoAfterEachFile();

            // check existing list element for previous file

            var needOutputError = false;

            // A file that mismatched on the previous pair gets its duplicate-version warning here,
            // one iteration later, when it has more than one duplicate version.
            if (previousErrorFile != null)
            {
                var sameFilesDataInList = previousErrorFile.GetDuplicateVersions();
                if (sameFilesDataInList.Count > 1)
                {
                    Logger.Warn((object)string.Format(LocalizedStrings.Messages.EL(), previousErrorFile.HistoryPath, sameFilesDataInList.Count));
                }
                previousErrorFile = null;
            }

            if (InterruptedReason != EngineInterruptedReason.None)
            {
                throw new OperationCanceledException();
            }

            // A null latest version skips the date and size checks for this pair.
            var currentFile = infoPair.Item1;
            var currentFileTreeWalkerFileInfoData = currentFile.GetLatestVersion();
            if (currentFileTreeWalkerFileInfoData == null)
            {
                Logger.Warn((object)string.Format(LocalizedStrings.Messages.El(), currentFile.HistoryPath));
                needOutputError = true;
            }

            var historyFile = infoPair.Item2;
            var fileDataFromHistoryFile = historyFile.GetLatestVersion();
            if (fileDataFromHistoryFile == null)
            {
                Logger.Warn((object)string.Format(LocalizedStrings.Messages.El(), historyFile.HistoryPath));
                needOutputError = true;
            }

            if (needOutputError)
            {
                checked
                {
                    _checkedFileCount++;
                }
            }
            else if(fileDataFromHistoryFile.ModifyDateUTC != currentFileTreeWalkerFileInfoData.ModifyDateUTC)  // different modify date
            {
                // Remembered so its duplicate versions can be checked on the next iteration or
                // after the loop.
                previousErrorFile = currentFile;
                Logger.Warn((object)string.Format(LocalizedStrings.Messages.EM(), 
                    currentFile.HistoryPath,
                    fileDataFromHistoryFile.A(), 
                    currentFileTreeWalkerFileInfoData.ModifyDateUTC));

                InsertLog(Resources.error_InconsistencyFound__Details_Date, historyFile.HistoryPath, 0, fileDataFromHistoryFile.ModifyDateUTC, fileDataFromHistoryFile.CompressedSize, OperationResult.Error);
                checked
                {
                    _checkedFileCount++;
                }
            }
            else if (fileDataFromHistoryFile.CompressedSize != currentFileTreeWalkerFileInfoData.CompressedSize) // different compressed size
            {
                previousErrorFile = currentFile;
                Logger.Warn((object)string.Format(LocalizedStrings.Messages.Em(),
                    currentFile.HistoryPath, fileDataFromHistoryFile.CompressedSize, currentFileTreeWalkerFileInfoData.CompressedSize));

                InsertLog(Resources.error_InconsistencyFound__Details_Size, historyFile.HistoryPath, 0, fileDataFromHistoryFile.ModifyDateUTC, fileDataFromHistoryFile.CompressedSize, OperationResult.Error);
                // Unlike the date branch, a size mismatch also counts as a failed file.
                _addNonMatchedFilesToBackupStatistics();

                checked
                {
                    _checkedFileCount++;
                }
            }
            else
            {
                checked
                {
                    _checkedFileCount++;
                }
            }
        }

        // Covers a mismatch on the last pair, which has no following iteration to handle it.
        if (previousErrorFile != null)
        {
            var sameFilesDataInList = previousErrorFile.GetDuplicateVersions();
            if (sameFilesDataInList.Count > 1)
            {
                Logger.Warn((object)string.Format(LocalizedStrings.Messages.EL(), previousErrorFile.HistoryPath, sameFilesDataInList.Count));
            }
        }
    }

    /// <summary>
    /// Progress is held at 99 during the comparison; only the checked count in the description
    /// changes.
    /// </summary>
    private void _updateStatusInfoAfterEachFile()
    {
        Status().Description = String.Format(LocalizedStrings.Messages.EN(), _checkedFileCount.ToString(LocalizedStrings.Messages.Cy()));
        Status().Progress = 99;
        Status().Save();
    }

    /// <summary>
    /// Two passes over the folders' direct files: current against old fills LeftOnly, then old
    /// against current fills RightOnly and Pairs. Example: current IDs {1, 2} and old IDs {2, 3}
    /// give LeftOnly [1], RightOnly [3] and Pairs [(current 2, old 2)], each pair added once.
    /// </summary>
    private static FileDiffSet<BackupFileEntry> _compareFiles(HistoryTree in_currentFolder, HistoryTree in_oldFolder)
    {
        var result = new FileDiffSet<BackupFileEntry>();

        // current files compare with old files.
        _compareFilesFromFolder(in_currentFolder, in_oldFolder, result, ComparisonSide.Left, false);

        // old files compare with current files.
        _compareFilesFromFolder(in_oldFolder, in_currentFolder, result, ComparisonSide.Right, true);

        return result;
    }

    /// <summary>
    /// Looks up each file of in_folder by ID in in_compareFolder; files with no match go to the
    /// list chosen by in_compareType, and matched files are added to Pairs only when in_mixedType
    /// is true.
    /// </summary>
    private static void _compareFilesFromFolder(HistoryTree in_folder, HistoryTree in_compareFolder, FileDiffSet<BackupFileEntry> in_results, ComparisonSide in_compareType, bool in_mixedType)
    {
        IList<BackupFileEntry> currentResultType;
        switch (in_compareType)
        {
            case ComparisonSide.Left:
                currentResultType = in_results.LeftOnly;
                break;
            case ComparisonSide.Right:
                currentResultType = in_results.RightOnly;
                break;

            // Only reached for a ComparisonSide value outside the two named members.
            default:
                throw new ArgumentOutOfRangeException(LocalizedStrings.Messages.En());
        }

        foreach (BackupFileEntry fileInfo in in_folder.GetFiles())
        {
            var fileInCompareFolder = in_compareFolder.FindFile(fileInfo.GetId());
            if (fileInCompareFolder == null)
                currentResultType.Add(fileInfo);
            else if (in_mixedType) // only the pass over the history folder pairs: (storage, history)
                in_results.Pairs.Add(new Tuple<BackupFileEntry, BackupFileEntry>(fileInCompareFolder, fileInfo));
        }
    }

    /// <summary>
    /// DateTime.MinValue marks that no log time override is wanted.
    /// </summary>
    private void InsertLog(string message, string path, int duration, DateTime date, long size, OperationResult status)
    {
        InsertLog(message, path, duration, date, size, status, DateTime.MinValue);
    }

    /// <summary>
    /// Strips the custom-path prefix, builds a ConsistencyCheck OperationReport with the given
    /// result, applies logTime only when it is later than DateTime.MinValue, and hands the report
    /// to ErrorReporter.
    /// </summary>
    private void InsertLog(string message, string path, int duration, DateTime date, long size, OperationResult status, DateTime logTime)
    {
        if (HistoryPathHelper.IsCustomPath(path))
        {
            // Removes CustomPathFolderName.Length + 1 characters, that is the folder name and the
            // one character after it.
            path = path.Substring(checked(HistoryPathHelper.CustomPathFolderName.Length + 1));
        }

        var report = new OperationReport(PlanConnection, message, OperationTypes.ConsistencyCheck, path, size, Plan().ID, date, duration);
        report.SetResult(status);
        if (logTime > DateTime.MinValue)
        {
            report.OverrideDate = logTime;
        }
        ErrorReporter.Add(report);
    }

    public override PlanTypes GetPlanType
    {
        get { return PlanTypes.ConsistencyCheck; }
    }

    /// <summary>
    /// Always false for this engine.
    /// </summary>
    public override bool IsEnabled
    {
        get { return false; }
    }

    protected override bool HasDeduplication
    {
        get { return true; }
    }

    #endregion

}
