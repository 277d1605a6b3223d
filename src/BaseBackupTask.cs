/*
 * Runs one file backup on top of CloudBackupEngine and reports on it afterwards. RunBackupWork
 * checks quota and import state, then RunBackup creates a ResultWriter upload queue and the
 * scanner that CreateScanner supplies. Each item the scanner finds is queued for upload, settings
 * files may be uploaded, and parent file IDs are gathered for the hybrid copy step. After that,
 * PrepareDeletes feeds retention results into the delete queue. ResolveFinalStatus turns scanner
 * counters and the interrupt reason into a final status. OnBeforeFinish uploads a detailed report,
 * and the notification senders then read the report URL, deletion delay and delayed retention
 * items that earlier steps stored in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using TorbeRo.Base;
using TorbeRo.Base.Schedule;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Client.Options;
using Messages = LocalizedStrings.Messages;

/// <summary>
/// Abstract base for file backup runs. A subclass must supply CreateScanner. It may override
/// CleanupAfterScan, OnScanCompleted and PrepareGfsBackup, and it must override StartRealTimeWatch
/// and RunRealTimeLoop if the plan can run in real time.
/// </summary>
internal abstract class BaseBackupTask : CloudBackupEngine
{
    #region Data

    /// <summary>
    /// Scanner made by CreateScanner inside RunBackup. It stays null until a run gets that far,
    /// which is why Interrupt, ResolveFinalStatus, RunBackupWork and GetFailedFileCount check it
    /// before use.
    /// </summary>
    protected BackupFileUploader ActiveScanner;
    /// <summary>
    /// Set by GetDeleteFilesEnumerator. It is int.MaxValue when the connection cannot delete,
    /// otherwise the retention delay read after the enumeration ends, and 0 until either happens.
    /// GetEventLogMessage prints it only when it is strictly between 0 and int.MaxValue, while the
    /// notifications send the raw value.
    /// </summary>
    private int DeletionDelayForReport;
    /// <summary>
    /// Retention items whose deletion is delayed. It is null until a retention pass finishes and an
    /// empty list when the connection cannot delete. The XML report and the DaysLeftToPurge values
    /// in the notifications read it.
    /// </summary>
    private List<RetentionItem> _resultDeletings;
    /// <summary>
    /// The plan passed to the constructor, kept with its concrete type so file-backup settings can
    /// be read directly; base.Plan() is the base-class accessor for the plan.
    /// </summary>
    protected readonly TorbeRo.Backup.Engine.Plan.Plan Plan;
    /// <summary>
    /// Web address of the uploaded detailed report. UploadDetailedReport clears it first and sets
    /// it only when the report upload ends as Done; every notification sender copies it unchanged,
    /// so it may be empty.
    /// </summary>
    private string _detailedReportUrl = string.Empty;

    #endregion

    #region Constructors

    /// <summary>
    /// Before any run starts, the constructor marks the search as not finished and records Working.
    /// RunBackup sets SearchFinished to true once Scan returns.
    /// </summary>
    public BaseBackupTask(TorbeRo.Backup.Engine.Plan.Plan plan)
        : base(plan)
    {
        Plan = plan;

        Status().SearchFinished = false;
        Status().Save(ExecutionStatus.Working);
    }

    #endregion

    /// <summary>
    /// Called once per RunBackup, after the upload queue is built and the connection's backup
    /// options are set. The result becomes ActiveScanner.
    /// </summary>
    protected abstract BackupFileUploader CreateScanner();

    /// <summary>
    /// Hook that RunBackup calls from a finally block, so it runs even when the scan or the wait
    /// for uploads throws.
    /// </summary>
    public virtual void CleanupAfterScan()
    {
    }

    /// <summary>
    /// Prepares a run after the base setup: it sets the file-name encryption password and tries to
    /// enable the backup and restore privileges. It then records in two global option objects
    /// whether backup semantics are in use.
    /// </summary>
    protected override void InitializeRun()
    {
        base.InitializeRun();

        if (Plan.UseFileNameEncryption)
        {
            // The key store gets the plan's encryption password only when file names are
            // encrypted.
            EncryptionKeyStore.SetPassword(Plan.EncryptionPassword);
        }

        // The flag becomes true only after both privileges are enabled without an exception. If
        // either Enable call throws, the flag stays false.
        bool useBackupOperator = false;
        if (Plan.UseBackupOperator)
        {
            // Collects the privilege messages; they are logged together only when both calls
            // succeed.
            StringBuilder privs = new StringBuilder();

            try
            {
                privs.Append(Messages.TryingUseBackupPrivilege());
                PrivilegeHelper.Enable(Privilege.Backup);

                privs.Append(Messages.TryingUseRestorePrivilege());
                PrivilegeHelper.Enable(Privilege.Restore);

                useBackupOperator = true;

                Logger.Info(Messages.PrivilegesInformation(), privs);
            }
            catch (Exception)
            {
                Logger.Error(Messages.BackupOperatorInformation());
            }
        }

        // Both options are written on every run, false included, so a true value left by an
        // earlier run in these shared instances is replaced.
        PhysicalFileOptions.Instance.UseBackupSemantics = useBackupOperator;
        GlobalOptions.Instance.GeneralOptions.UseBackupOperator = useBackupOperator;
    }

    protected override void LogConnectionInfo()
    {
        base.LogConnectionInfo();

        // Adds the plan's compression setting to the connection details that the base class logs.
        Logger.Info(Messages.BackupCompression(), Plan.UseCompression);
    }

    /// <summary>
    /// Logs totals for the run. The whole body sits in try/catch, so an error while building the
    /// summary is logged and does not end the run.
    /// </summary>
    protected override void LogRunSummary()
    {
        try
        {
            base.LogRunSummary();

            Logger.Info(
                Messages.PlanSummary(),
                Status().TotalScannedFileCount, SizeFormatter.Format(Status().TotalScannedFileSize),
                Status().TotalUploadedFileCount, SizeFormatter.Format(Status().TotalUploadedFileSize),
                Status().TotalDeletedFileCount, Status().TotalFailedFileCount);

            // UploadManager is null when RunBackup never reached the point where it builds the
            // queue, so the scan summary is left out in that case.
            if (UploadManager != null)
            {
                Logger.Info(Messages.ScanSummary(), UploadManager.GetFileCount(), UploadManager.GetTotalBytes(),
                    SizeFormatter.Format(UploadManager.GetTotalBytes()));
            }
        }
        catch (Exception e)
        {
            Logger.Error((object)Messages.SummaryFailed(), e);
        }
    }

    /// <summary>
    /// Gives the three settings files whose old stored versions retention also prunes: the plan's
    /// license settings file, the engine settings file and the UI settings file.
    /// </summary>
    private IEnumerable<string> GetSettingsFileNames()
    {
        List<string> names = new List<string>();

        names.Add(LicenseValidator.GetSettingsFile(base.Plan()));
        names.Add(EngineSettings.FileName);
        names.Add(EngineSettings.UISettings);

        return names;
    }

    /// <summary>
    /// Lazy iterator that EnqueueDeletes pulls one item at a time. The code after the loops, which
    /// stores DeletionDelayForReport and _resultDeletings, runs only when the caller reads to the
    /// end. An interrupted pass therefore leaves both fields with their earlier values.
    /// </summary>
    private IEnumerable<BrowseItem> GetDeleteFilesEnumerator(HistoryComparer pathSettings, SettingsBase retentionSettings)
    {
        // For a connection without delete support nothing is yielded. int.MaxValue and an empty
        // list are stored so the reports show no pending deletion.
        if (!((AccountContext)pathSettings).GetConnection().IsSupportDelete)
        {
            DeletionDelayForReport = int.MaxValue;
            _resultDeletings = new List<RetentionItem>();
            yield break;
        }

        // The retention task shares the plan mutex and the run's cancel token. Its heartbeat goes
        // to OnRetentionProgress, so a paused run blocks while retention is being computed.
        RetentionTask retention = new RetentionTask(retentionSettings, pathSettings,
            GetPlanMutex());
        IBackupRequest request = retention;
        request.SetCanceler(CancelToken);
        request.Heartbeat += OnRetentionProgress;

        foreach (BrowseItem item in request.GetItemsToDelete())
        {
            // Stops yielding as soon as the run is interrupted; the settings versions and the
            // report fields below are then skipped.
            if (IsInterruptedState())
            {
                yield break;
            }

            yield return item;
        }

        // Old versions of the settings files are pruned only for plans that save their settings in
        // the cloud.
        if (Plan.SavePlanInCloud)
        {
            foreach (string settingsFile in GetSettingsFileNames())
            {
                WaitIfPaused(Messages.CollectingSettingsVersions());
                // The history path joins the configuration folder name with the settings file's
                // relative name using the path format message, and it is then looked up in the
                // connection's history database.
                string historyPath = string.Format(Messages.ConfigurationFilePathFormat(),
                    HistoryPathHelper.ConfigurationFolderName, BackupPathHelper.GetRelativeName(settingsFile));
                TorbeRo.Backup.Engine.PlanHistory.File file =
                    ((AccountContext)pathSettings).GetDatabase().FindFile(historyPath);
                // A settings file that was never stored has no history entry and is skipped.
                if (file == null)
                {
                    continue;
                }

                foreach (BrowseItem version in retention.GetVersionsToDelete(file, true))
                {
                    yield return version;
                }
            }
        }

        // Read only after every item has been yielded, so both values cover the whole retention
        // pass.
        DeletionDelayForReport = request.GetDeletionDelay();
        _resultDeletings = request.GetDelayedItems();
    }

    protected override string GetErrorMessage()
    {
        return GetCurrentOperationError();
    }

    /// <summary>
    /// Interrupts the run once under StatusLock. A second call finds IsInterrupted set and returns.
    /// The scanner and the hybrid worker are cancelled in separate try blocks, so a failure in one
    /// is logged and the other is still cancelled.
    /// </summary>
    internal override void Interrupt(EngineInterruptedReason reason)
    {
        bool acquireLock = false;
        object lockObject = null;
        try
        {
            // The Monitor.Enter overload with a ref flag, together with the saved lock object,
            // lets the finally block release exactly the lock taken, and only if it was taken.
            Monitor.Enter(lockObject = StatusLock, ref acquireLock);
            if (IsInterrupted)
            {
                return;
            }

            // The base interrupt runs first. Only then are the scanner and the hybrid worker told
            // to cancel.
            base.Interrupt(reason);

            if (ActiveScanner != null)
            {
                try
                {
                    ActiveScanner.Cancel();
                    Logger.Warn((object)Messages.BackupServiceStopping());
                }
                catch (Exception e)
                {
                    Logger.Error((object)Messages.StoppingBackupServiceFailed(), e);
                }
            }

            if (HybridWorker != null)
            {
                try
                {
                    HybridWorker.Cancel();
                    Logger.Warn((object)Messages.HybridServiceStopping());
                }
                catch (Exception e)
                {
                    Logger.Error((object)Messages.StoppingHybridServiceFailed(), e);
                }
            }
        }
        finally
        {
            if (acquireLock)
            {
                Monitor.Exit(lockObject);
            }
        }
    }

    /// <summary>
    /// Mirrors the plan setting; RunBackup passes its inverse to the upload queue.
    /// </summary>
    protected override bool SkipsInUseFiles
    {
        get { return Plan.SkipInUseFiles; }
    }

    /// <summary>
    /// Checks are in a fixed order and the first match decides the status. Manual and scheduled
    /// stops do not raise warnings for missing paths, in-use files or over-long names. For example,
    /// a run stopped by hand with two missing paths and no failed files falls through to the base
    /// result.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool printOutput, out BaseError er)
    {
        // After an import error, a run that still uploaded something, say 3 files, ends as Warning
        // with an ImportError. A run that uploaded 0 files ends as Error with a GeneralError.
        if (InterruptedReason == EngineInterruptedReason.ImportError)
        {
            if (Status().TotalUploadedFileCount > 0)
            {
                if (printOutput)
                {
                    Logger.Warn((object)Messages.ImportFilesNotUploaded());
                }
                er = new ImportError(ErrorMessageFactory.ImportFilesNotUploaded());
                return ExecutionStatus.Warning;
            }

            if (printOutput)
            {
                Logger.Error((object)Messages.ImportFailed());
            }
            er = new GeneralError(ErrorMessageFactory.ImportFinishedWithError());
            return ExecutionStatus.Error;
        }

        // A snowball import error always gives Error. printOutput is not consulted here, so
        // nothing is logged.
        if (InterruptedReason == EngineInterruptedReason.ImportSnowballError)
        {
            er = new ImportError(ErrorMessageFactory.ImportSnowballSyncError(), true);
            return ExecutionStatus.Error;
        }

        // The local connection's space limit is checked before the hybrid connection's; either one
        // gives Error with the error that BuildSpaceError builds.
        if (ActiveScanner != null && ActiveScanner.IsAccessCountExceeded())
        {
            er = BuildSpaceError(printOutput, CurrentPlan.GetActualConnection(), IsLocalLimited, RestoreAvailableLocal);
            return ExecutionStatus.Error;
        }

        if (HybridWorker != null && HybridWorker.IsAccessCountExceeded())
        {
            er = BuildSpaceError(printOutput, CurrentPlan.GetActualHybridConnection(), IsHybridLimited,
                HybridRestoreAvailable);
            return ExecutionStatus.Error;
        }

        if (ActiveScanner != null && ActiveScanner.GetMissingPaths().Count > 0
                                  && InterruptedReason != EngineInterruptedReason.Manual
                                  && InterruptedReason != EngineInterruptedReason.Schedule)
        {
            if (printOutput)
            {
                Logger.Warn((object)Messages.SomePathsNotFound());
            }
            // When the plan ignores missing paths, the warning has already been logged but no
            // status is returned, and the later checks decide.
            if (!base.IgnoresPathNotFound())
            {
                er = new PathNotExistsError(ErrorMessageFactory.SomePathsNotExist(),
                    ActiveScanner.GetMissingPaths());
                return ExecutionStatus.Warning;
            }
        }

        // The count of skipped in-use files exists only on BackupSession; other scanner types skip
        // this check.
        BackupSession session = ActiveScanner as BackupSession;
        if (session != null && session.GetSkippedInUseCount() > 0
            && InterruptedReason != EngineInterruptedReason.Manual
            && InterruptedReason != EngineInterruptedReason.Schedule)
        {
            if (printOutput)
            {
                Logger.Warn((object)Messages.InUseFilesSkipped());
            }
            er = new GeneralError(ErrorMessageFactory.OpenedFilesError());
            return ExecutionStatus.Warning;
        }

        // Failed files give Error with no error object, and this check comes before the check for
        // over-long names.
        if (ActiveScanner != null && ActiveScanner.GetFailedCount() > 0)
        {
            er = null;
            return ExecutionStatus.Error;
        }

        if (ActiveScanner != null && ActiveScanner.GetTooLongCount() > 0
                                  && InterruptedReason != EngineInterruptedReason.Manual
                                  && InterruptedReason != EngineInterruptedReason.Schedule)
        {
            if (printOutput)
            {
                Logger.Warn((object)Messages.FilesTooLong());
            }
            er = new GeneralError(ErrorMessageFactory.FilesTooLong());
            return ExecutionStatus.Warning;
        }

        // The base class decides everything not matched above. Its result can still be changed by
        // the ransomware check below.
        ExecutionStatus executionResult = base.ResolveFinalStatus(printOutput, out er);

        // Only a Done result is lowered, to Warning with a RansomwareError. The upload queue must
        // be a ResultWriter, the plan must enable detection and the status must report a
        // detection.
        if (executionResult == ExecutionStatus.Done
            && UploadManager != null
            && UploadManager is ResultWriter
            && Plan.UseRansomwareDetection
            && Status().IsRansomwareDetected)
        {
            if (printOutput)
            {
                Logger.Error((object)Messages.RansomwareDetected());
            }
            er = new RansomwareError(ErrorMessageFactory.RansomwareFound());
            return ExecutionStatus.Warning;
        }

        return executionResult;
    }

    /// <summary>
    /// Sequence of one run: quota check, snowball import, PrepareBackup, tracker update, then
    /// either a full backup or an upload of history versions only. After that come FinishImport,
    /// hybrid scheduling and deletion of old versions.
    /// </summary>
    protected override void RunBackupWork()
    {
        // The run stops only when used space is more than 10% over the limit. With a 100 GB limit,
        // 111 GB used throws (110 < 111), while 109 GB used continues.
        if (EnvironmentInfo.IsGoogleAccount() && BaseConnection.IsMBSConnection(PlanConnection) &&
            Limits.SpaceLimit * 1.1 < Limits.UsedSpace)
        {
            throw new Exception(string.Format(Resources.strQuotaLimitExceeded,
                SizeFormatter.Format(Limits.SpaceLimit)));
        }

        bool uploadHistoryOnly = false;
        bool updateTracker = false;
        // Snowball import processing sets both flags through ref. A false result ends the run
        // before PrepareBackup.
        if (!ProcessSnowballImport(ref uploadHistoryOnly, ref updateTracker))
        {
            return;
        }

        PrepareBackup();

        if (updateTracker)
        {
            base.UpdateTrackerPlan();
        }

        if (uploadHistoryOnly)
        {
            UploadHistoryVersions();
        }
        else
        {
            RunBackup();
        }

        FinishImport();
        // A run stopped before RunBackup made its upload manager has nothing to copy.
        if (base.Plan().IsHybrid() && UploadManager != null)
        {
            // The writer's list is copied before it is cleared and set to null, because the copy
            // is what survives. The scanner's own list is then appended, so StartHybridSearch gets
            // IDs from both.
            List<int> listParentFileIDToSchedule =
                new List<int>(((ResultWriter)UploadManager).ListParentFileIDToSchedule);
            ((ResultWriter)UploadManager).ListParentFileIDToSchedule.Clear();
            ((ResultWriter)UploadManager).ListParentFileIDToSchedule = null;

            RunMetadataView pairTask = null;
            if (ActiveScanner is BackupSession)
            {
                if (((BackupSession)ActiveScanner).ListParentFileIDToSchedule != null)
                {
                    listParentFileIDToSchedule.AddRange(((BackupSession)ActiveScanner).ListParentFileIDToSchedule);
                    ((BackupSession)ActiveScanner).ListParentFileIDToSchedule.Clear();
                    ((BackupSession)ActiveScanner).ListParentFileIDToSchedule = null;
                }
                // A pair task is handed over only when the scanner is a BackupSession that has
                // one; otherwise null is passed.
                if (((BackupSession)ActiveScanner).GetPairTask() != null)
                {
                    pairTask = ((BackupSession)ActiveScanner).GetPairTask();
                }
            }

            base.StartHybridSearch(Plan, listParentFileIDToSchedule, pairTask);
        }

        // Old versions are removed only after a run that was not interrupted and that did a full
        // backup rather than a history-only upload.
        if (InterruptedReason == EngineInterruptedReason.None && !uploadHistoryOnly)
        {
            DeleteOldVersions();
        }
    }

    /// <summary>
    /// A real-time plan's next run is the current UTC time plus the instant backup notification
    /// interval; other plans use the base schedule.
    /// </summary>
    protected override DateTime GetNextRunDate()
    {
        if (IsRealTime())
        {
            return DateTime.UtcNow.Add(EngineSettings.Instance.InstantBackupNotificationInterval);
        }

        return base.GetNextRunDate();
    }

    /// <summary>
    /// Real-time mode needs a realtime, enabled schedule, no import to disk and no GFS job.
    /// SendSmtpNotification can change ImportBackupToDisk and so change this result.
    /// </summary>
    protected override bool IsRealTime()
    {
        return !ImportBackupToDisk &&
               base.Plan().Schedule.RecurType == RecurType.Realtime &&
               base.Plan().Schedule.Enabled &&
               !base.IsGfsJobSelected;
    }

    private void RunBackup()
    {
        if (IsRealTime())
        {
            // Real-time runs call StartRealTimeWatch and RunRealTimeLoop. Both throw
            // NotSupportedException here, so a subclass that can run in real time must override
            // both.
            StartRealTimeWatch();
        }

        // The whole scan and upload block is skipped if the run is already interrupted, including
        // by anything StartRealTimeWatch did.
        if (InterruptedReason == EngineInterruptedReason.None)
        {
            // Working is recorded only when the status is not already Running, Error, Paused,
            // Stopping, Interrupted or Deleting, so those states are kept.
            if (!ByteEncoder.IsOneOf(Status().Mode, new object[]
                {
                    ExecutionStatus.Running,
                    ExecutionStatus.Error,
                    ExecutionStatus.Paused,
                    ExecutionStatus.Stopping,
                    ExecutionStatus.Interrupted,
                    ExecutionStatus.Deleting
                }))
            {
                Status().Save(ExecutionStatus.Working);
            }

            if (EnvironmentInfo.IsGoogleAccount())
            {
                ReportUsage();
            }

            if (base.Plan().IsHybrid())
            {
                // Hybrid plans set this global engine setting to true; nothing here sets it back.
                EngineSettings.Instance.UseHybridV1 = true;
            }

            // A new ResultWriter is made on every call and replaces any earlier UploadManager. Its
            // last argument marks hybrid plans.
            UploadManager = new ResultWriter(Plan.ID, History, Status(), base.Plan().IsHybrid());
            UploadManager.SetProcessInUseFiles(!Plan.SkipInUseFiles);
            UploadManager.AddIdleHandler(OnUploadIdle);
            UploadManager.AddProcessHandler(new ProcessEventHandler(OnBackupServiceInformationMessage));
            UploadManager.AddItemHandler(OnSearchItem);
            UploadManager.AddStateHandler(OnOperationStateChanged);
            // The pause and resume handlers forward to UploadManager.Pause and Resume, so they
            // depend on the queue built just above.
            AddPausedHandler(OnPaused);
            AddResumedHandler(OnResumed);
            PrepareGfsBackup((IBackupFileSettings)Plan);

            try
            {
                // Connection options are set before the scanner is made, and UploadDetailedReport
                // sets them back to these same values after it has changed them.
                PlanConnection.SetBackupOptions(!Plan.IsSimple, (IBackupFileSettings)Plan);
                ActiveScanner = CreateScanner();
                ActiveScanner.SetSpaceAvailable(SpaceAvailable);
                // Each item the scanner reports reaches OnItemFound and is put into UploadManager
                // while the scan goes on.
                ActiveScanner.AddItemProcessedHandler(OnItemFound);
                if (Plan.UseRansomwareDetection)
                {
                    ActiveScanner.AddRansomwareHandler(OnRansomwareFound);
                }
                ActiveScanner.Scan(Plan.Items, Plan.ExcludedItems, Plan.ID);
                // Once Scan returns, the items the scanner skipped are added to the failed count.
                // The search is marked finished before the OnScanCompleted hook runs.
                Status().FailedFileCount += ActiveScanner.GetSkippedCount();
                Status().SearchFinished = true;
                OnScanCompleted();

                // Settings files are uploaded only by a run that was not interrupted and only when
                // ShouldSavePlanInCloud allows it. A separate engine and session on the same
                // Transfer are used and disposed by the using block.
                if (InterruptedReason == EngineInterruptedReason.None && ShouldSavePlanInCloud())
                {
                    BackupEngine engine = new BackupEngine((IBackupFileSettings)Plan, Transfer, base.Plan().ID,
                        CancelToken);
                    using (BackupFileUploader settingsUploader = BackupSession.Create((IBackupFileSettings)Plan,
                        Transfer, engine, base.Plan().ID, base.IsGfsJobSelected, CancelToken,
                        base.GetImportStatus(Plan), null, null))
                    {
                        settingsUploader.Completed += OnSettingsUploaded;
                        settingsUploader.AddItemProcessedHandler(OnSettingsItemProcessed);
                        if (Plan.UseRansomwareDetection)
                        {
                            settingsUploader.AddRansomwareHandler(OnRansomwareFound);
                        }

                        ((BackupRunner2)this).SaveSettingsFiles(settingsUploader);

                        // The settings uploader's parent IDs are merged into the writer's list,
                        // skipping IDs already there. The uploader's list is then cleared so they
                        // are not added twice.
                        if (((ResultWriter)UploadManager).ListParentFileIDToSchedule != null)
                        {
                            for (int i = 0; i < settingsUploader.History.GetParentIds().Count; i++)
                            {
                                int parentFileID = settingsUploader.History.GetParentIds()[i];
                                if (!((ResultWriter)UploadManager).ListParentFileIDToSchedule.Contains(parentFileID))
                                {
                                    ((ResultWriter)UploadManager).ListParentFileIDToSchedule.Add(parentFileID);
                                }
                            }
                            settingsUploader.History.GetParentIds().Clear();
                        }
                    }
                }

                // Complete closes the queue to new items; the WaitForResult below depends on it
                // having been called.
                UploadManager.Complete();

                if (InterruptedReason == EngineInterruptedReason.None)
                {
                    Logger.Info((object)Messages.WaitingForUploads());
                    UploadManager.WaitForResult();
                    Thread.Sleep(1000);

                    BackupSession session = ActiveScanner as BackupSession;
                    if (session != null)
                    {
                        // Failed and over-long file counts go to ErrorReporter, and only for a
                        // BackupSession scanner.
                        if (session.FailedFilesCount > 0)
                        {
                            ErrorReporter.ReportSkippedFiles(session.FailedFilesCount, Messages.FilesNotBackedUp(),
                                base.Plan().ID, Connection(), session.ErrorDetails, 0);
                        }
                        if (session.TooLongFilesCount > 0)
                        {
                            ErrorReporter.ReportTooLongFiles(session.TooLongFilesCount, Messages.FilesNotBackedUp(),
                                base.Plan().ID, Connection(), session.ErrorDetails, 0);
                        }
                    }
                }
                else
                {
                    // On an interrupted run nothing is awaited; the queue was already completed
                    // above.
                    Logger.Error((object)Messages.BackupInterrupted());
                }
            }
            finally
            {
                CleanupAfterScan();
            }

            Logger.Info((object)Messages.ScanFinished());
            // Only the item and state handlers are removed after the scan. The idle and process
            // handlers stay attached to UploadManager.
            UploadManager.RemoveItemHandler(OnSearchItem);
            UploadManager.RemoveStateHandler(OnOperationStateChanged);

            // Same merge as for the settings uploader, this time with the scanner's parent IDs;
            // RunBackupWork later adds the BackupSession's own list.
            if (((ResultWriter)UploadManager).ListParentFileIDToSchedule != null)
            {
                for (int i = 0; i < ActiveScanner.History.GetParentIds().Count; i++)
                {
                    int parentFileID = ActiveScanner.History.GetParentIds()[i];
                    if (!((ResultWriter)UploadManager).ListParentFileIDToSchedule.Contains(parentFileID))
                    {
                        ((ResultWriter)UploadManager).ListParentFileIDToSchedule.Add(parentFileID);
                    }
                }
                ActiveScanner.History.GetParentIds().Clear();
            }
        }

        // IsRealTime is checked again after the scan, and RunRealTimeLoop then keeps the run going
        // in real-time mode.
        if (IsRealTime())
        {
            RunRealTimeLoop();
        }

        Status().Description = string.Empty;
    }

    private void OnOperationStateChanged(object sender, OperationStateEventArgs e)
    {
        ThrottleActiveScanner();
    }

    private void OnSearchItem(object sender, ItemEventArgs e)
    {
        ThrottleActiveScanner();
    }

    /// <summary>
    /// The default throws NotSupportedException; RunBackup calls it only when IsRealTime is true.
    /// </summary>
    protected virtual void StartRealTimeWatch()
    {
        throw new NotSupportedException();
    }

    protected virtual void RunRealTimeLoop()
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Hook that runs right after SearchFinished is set and before any settings upload.
    /// </summary>
    protected virtual void OnScanCompleted()
    {
    }

    /// <summary>
    /// Hook called with the plan's settings after the upload queue and handlers exist, but before
    /// connection options are set and the scanner is made.
    /// </summary>
    protected virtual void PrepareGfsBackup(IBackupFileSettings settings)
    {
    }

    /// <summary>
    /// After the base dispose, the observers held by the shared BackupServiceHost instance are
    /// disposed as well.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();

        BackupServiceHost.GetInstance().DisposeObservers();
    }

    /// <summary>
    /// Lets the base class throttle the current scanner. Item, state, process and found-item events
    /// all lead here.
    /// </summary>
    private void ThrottleActiveScanner()
    {
        base.ThrottleUploader(ActiveScanner);
    }

    private void OnBackupServiceInformationMessage(object sender, ProcessEventArgs ex)
    {
        // A critical message records Error, cancels the scanner and sets FatalError as the
        // interrupt reason without throttling. RunBackup's later checks of InterruptedReason then
        // skip waiting for uploads.
        if (ex.IsCriticalError())
        {
            Status().Save(ExecutionStatus.Error);
            ActiveScanner.Cancel();
            InterruptedReason = EngineInterruptedReason.FatalError;
            return;
        }

        ThrottleActiveScanner();
    }

    /// <summary>
    /// Queues all deletions for the run. The plan's retention policy is used on the main
    /// connection, and for hybrid plans the plan itself is used as retention settings on the hybrid
    /// destination. FilesToDeleteCount is set once both passes are queued.
    /// </summary>
    protected override void PrepareDeletes(ProcessingArgs args)
    {
        PlanConnection.SetBackupOptions(true, (IBackupFileSettings)Plan);

        SettingsBase retention = Plan.GetRetentionPolicy() as SettingsBase;
        // Hybrid delete settings get the plan as their local settings before the retention pass.
        // Any other policy type is passed on as it is.
        if (retention is HybridDeleteFileSettings)
        {
            ((HybridDeleteFileSettings)retention).DeleteLocalSettings = (SettingsBase)Plan;
        }

        EnqueueDeletes(args, Transfer, retention);

        if (base.Plan().IsHybrid())
        {
            BaseConnection actualDestConnection = base.Plan().GetActualHybridConnection();
            HistoryComparer destPathSettings = base.CreateSearchOptions(actualDestConnection, Transfer.IsSimple(), true);
            // This second pass runs the enumerator again, so DeletionDelayForReport and
            // _resultDeletings end up holding the hybrid destination's values.
            EnqueueDeletes(args, destPathSettings, (SettingsBase)Plan);
        }

        Status().FilesToDeleteCount = args.GetCount();
    }

    /// <summary>
    /// Pulls items from the retention enumerator and applies back-pressure. When the queue reaches
    /// the maximum, it sleeps in 1-second steps until the queue falls below the continue level.
    /// With a maximum of 1000 and a continue level of 500, adding stops at 1000 and starts again at
    /// 499.
    /// </summary>
    private void EnqueueDeletes(ProcessingArgs args, HistoryComparer pathSettings, SettingsBase retention)
    {
        foreach (BrowseItem item in GetDeleteFilesEnumerator(pathSettings, retention))
        {
            // Throws as soon as the run is interrupted; the same check runs in each second of
            // waiting.
            ThrowIfInterrupted();

            if (args.GetQueueLength() >= EngineSettings.Instance.UploadQueueMaximumItemsIn)
            {
                while (args.GetQueueLength() >= EngineSettings.Instance.UploadQueueItemsOnContinue)
                {
                    if (Logger.IsDebugEnabled())
                    {
                        Logger.Debug(Messages.DeleteQueueFull(), args.GetQueueLength());
                    }
                    Thread.Sleep(1000);
                    ThrowIfInterrupted();
                    WaitIfPaused(Messages.WaitingForDeleteQueue());
                }
            }

            BackupItem backupItem = (BackupItem)item;
            // The first item whose connection supports multi-delete sets MultiDeleteConnection;
            // later items never change it.
            if (MultiDeleteConnection == null && backupItem.GetConnection().IsSupportMultiDelete)
            {
                MultiDeleteConnection = backupItem.GetConnection();
            }

            base.AddToDeleteQueue(args, backupItem);
            WaitIfPaused(Messages.CollectingFilesToDelete());
        }

        // After the loop a null entry is queued once per call, so a hybrid run queues two.
        base.AddToDeleteQueue(args, null);
        WaitIfPaused(Messages.CollectingFilesToDelete());
    }

    /// <summary>
    /// Puts each found item into the upload queue and then throttles the scanner.
    /// </summary>
    private void OnItemFound(object sender, EventArgs<BackupItem> e)
    {
        UploadManager.Enqueue(e.Params);
        ThrottleActiveScanner();
    }

    /// <summary>
    /// Gets the error description from the current operations
    /// </summary>
    private string GetCurrentOperationError()
    {
        // The status error message takes priority. Otherwise the method counts distinct messages
        // from operations that are not Done and lists each with its count, so three operations
        // failing with the same message give one line with 3.
        if (Status() != null && Status().Error != null)
        {
            return Status().Error.Message;
        }

        StringBuilder table = new StringBuilder();

        try
        {
            if (UploadManager != null)
            {
                Dictionary<string, int> messages = new Dictionary<string, int>();

                // The operations list is locked while it is read, so the upload code cannot change
                // it during the loop; the table is built after the lock is released.
                lock (UploadManager.GetOperations())
                {
                    foreach (BackupItem dop in UploadManager.GetOperations())
                    {
                        if (dop.GetStatus() != OperationStatus.Done)
                        {
                            string msg = string.Empty;
                            // Warnings caused by missing files or denied access are not counted.
                            if (dop.GetStatus() == OperationStatus.Warning && dop.GetError() != null &&
                                !(dop.GetError() is FileNotFoundException) &&
                                !(dop.GetError() is UnauthorizedAccessException))
                            {
                                msg = dop.GetError() == null ? Messages.OperationWarning() : dop.GetError().Message;
                            }
                            else if (dop.GetStatus() == OperationStatus.Error)
                            {
                                msg = dop.GetError() == null ? Messages.OperationError() : dop.GetError().Message;
                            }
                            else if (dop.GetStatus() == OperationStatus.Processing &&
                                     InterruptedReason == EngineInterruptedReason.None)
                            {
                                msg = Messages.ProcessingError();
                            }
                            else if (dop.GetStatus() == OperationStatus.Pending &&
                                     InterruptedReason == EngineInterruptedReason.None)
                            {
                                msg = Messages.PendingError();
                            }

                            if (!string.IsNullOrEmpty(msg))
                            {
                                if (messages.ContainsKey(msg))
                                {
                                    messages[msg]++;
                                }
                                else
                                {
                                    messages[msg] = 1;
                                }
                            }
                        }
                    }
                }

                foreach (KeyValuePair<string, int> message in messages)
                {
                    table.AppendFormat(Messages.AggregateError(), message.Key.Trim(), message.Value);
                    table.AppendLine();
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error((object)Messages.CantCreateErrorTable(), e);
        }

        // The table is returned only when the plan is present; otherwise, and when nothing was
        // collected, the result is an empty string.
        if (table.Length > 0 && base.Plan() != null)
        {
            return table.ToString();
        }

        return string.Empty;
    }

    /// <summary>
    /// get number of failed files during backup operation
    /// </summary>
    protected int GetFailedFileCount()
    {
        // Adds to the status failure total the scanner's over-long files, missing paths and failed
        // files. For example 2 + 1 + 1 + 3 gives 7.
        int failedFiles = Status().TotalFailedFileCount;
        if (ActiveScanner != null)
        {
            failedFiles += ActiveScanner.GetTooLongCount();
            failedFiles += ActiveScanner.GetMissingPaths().Count;
            failedFiles += ActiveScanner.GetFailedCount();
        }
        return failedFiles;
    }

    protected int GetFilesToBackupCount()
    {
        // Files that should have been backed up are the uploaded ones plus the failed ones: 40
        // uploaded and 7 failed give 47.
        int processedFiles = Status().TotalUploadedFileCount;
        processedFiles += GetFailedFileCount();
        return processedFiles;
    }

    /// <summary>
    /// Resuming records Running before the queue is resumed.
    /// </summary>
    private void OnResumed(object sender, EventArgs e)
    {
        Status().Save(ExecutionStatus.Running);
        UploadManager.Resume();
    }

    private void OnPaused(object sender, EventArgs e)
    {
        UploadManager.Pause();
    }

    /// <summary>
    /// Builds and uploads the detailed report. OnBeforeFinish calls it. A report is made only when
    /// generation is on, the connection supports detailed reports, filename encryption is off, and
    /// a status and Transfer exist.
    /// </summary>
    protected void UploadDetailedReport()
    {
        _detailedReportUrl = string.Empty;

        BaseConnection connection = PlanConnection;
        // For hybrid plans the report goes to the hybrid connection rather than the plan
        // connection.
        if (base.Plan().IsHybrid())
        {
            connection = base.Plan().GetActualHybridConnection();
        }

        if (base.Plan().Notification.GenerateReport
            && connection.IsSupportDetailedReport)
        {
            string tempFile = string.Empty;
            try
            {
                try
                {
                    if (!Plan.UseFileNameEncryption && Status() != null && Transfer != null)
                    {
                        BackupFileWriter reportItem = null;

                        // The temporary file is created only after the checks above pass; the
                        // finally block deletes it if it exists.
                        tempFile = Path.GetTempFileName();

                        // Windows 8 and later get a JSON report. Older systems get XML turned into
                        // HTML by an XSLT.
                        if (EnvironmentInfo.IsWindows8AndHigher())
                        {
                            SaveDetailedReportAsJson(tempFile);
                        }
                        else
                        {
                            SaveDetailedReportAsXml(tempFile);
                        }

                        bool isSimple = false;

                        // The report uses its own settings: not simple and compressed, except that
                        // the listed connection types are not compressed, and file-system
                        // connections are not encrypted either.
                        BackupFileSettings setts = new BackupFileSettings();
                        setts.IsSimple = isSimple;
                        setts.UseCompression = true;

                        if (connection is FileSystemConnection)
                        {
                            setts.UseCompression = false;
                        }

                        if (connection is BackblazeConnection)
                        {
                            setts.UseCompression = false;
                        }

                        if (connection is SGConnection &&
                            ByteEncoder.IsOneOf(((SGConnection)connection).SGCloudTypeValue,
                                new object[] { CloudType.FreedomStore, CloudType.BackBlaze }))
                        {
                            setts.UseCompression = false;
                        }

                        if (connection is FileSystemConnection)
                        {
                            setts.UseEncryption = false;
                        }

                        // Applies the report settings to the connection. The finally block sets
                        // the plan's own options back, even when the upload fails.
                        connection.SetBackupOptions(false, (IBackupFileSettings)setts);

                        // This global advanced option is set to false and is not set back here.
                        AppHost.GetInstance().GetOptions().AdvancedOptions.UseCompressionContainer = false;

                        HistoryComparer parent = Transfer;
                        if (base.Plan().IsHybrid())
                        {
                            parent = base.CreateSearchOptions(connection, Transfer.IsSimple(), true);
                        }

                        BackupEngine engine = new BackupEngine((IBackupFileSettings)setts, parent, base.Plan().ID,
                            CancelToken);

                        using (BackupFileUploader uploader = new BackupSession((IBackupFileSettings)setts, parent,
                            engine, base.Plan().ID, base.IsGfsJobSelected, CancelToken, null, null))
                        {
                            // The handler keeps the item that UploadFile produces. A separate
                            // ResultWriter with an empty plan ID and a new PlanStatus then uploads
                            // it and waits for it to finish.
                            uploader.AddItemProcessedHandler((sender, e) => reportItem = (BackupFileWriter)e.Params);
                            uploader.UploadFile(tempFile, base.Plan().ID);
                        }

                        if (reportItem != null)
                        {
                            using (UploadQueue session = new ResultWriter(Guid.Empty,
                                ((AccountContext)parent).GetDatabase(), new PlanStatus(), false))
                            {
                                session.SetCanceler(CancelToken);
                                session.Enqueue(reportItem);
                                session.Complete();
                                session.WaitForResult();
                            }

                            // On Done, the address is the signed URL when the connection supports
                            // one, and otherwise the web access base path plus the item's cloud
                            // path. Its size is added to the uploaded size.
                            if (reportItem.GetStatus() == OperationStatus.Done)
                            {
                                if (connection.IsSupportSignedUrl)
                                {
                                    _detailedReportUrl = reportItem.GetSignedUrl();
                                }
                                else
                                {
                                    CloudPath path = connection.GetCloudPath(new CloudItem(reportItem.GetName(),
                                        reportItem.GetFullName(), isSimple, false, string.Empty,
                                        string.Empty, UploadOptions.File, null));
                                    _detailedReportUrl = Messages.WebAccessBasePath() + path.GetWebAccessPath();
                                }

                                Status().UploadedFileSize += reportItem.GetSize();
                            }
                            else
                            {
                                // An item that did not finish is added to the main queue's
                                // operations list.
                                UploadManager.GetOperations().Add(reportItem);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any failure while building or uploading is only logged, so the run's status
                    // does not depend on the report.
                    Logger.Error((object)Messages.DetailedReportCreationFailed(), e);
                }
            }
            finally
            {
                if (DiskFileManager.Exists(tempFile))
                {
                    DiskFileManager.SafeDelete(tempFile);
                }

                if (connection != null)
                {
                    connection.SetBackupOptions(!Plan.IsSimple, (IBackupFileSettings)Plan);
                }
            }
        }
    }

    /// <summary>
    /// Writes the JSON report from the status counters and from the operation history since the
    /// last notification time, which also gives the start date and duration. Uploads without an
    /// error count as copied and every delete counts as purged. Other entries with an error count
    /// as failed, and all remaining entries are dropped.
    /// </summary>
    private void SaveDetailedReportAsJson(string reportFile)
    {
        Logger.Warn(Messages.SavingReportAsJson());

        ReportUploadJson report = new ReportUploadJson();
        report.PlanName = base.Plan().Name;
        report.ComputerName = Environment.MachineName;
        report.BuildVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        report.Encryption = Plan.UseEncryption ? Messages.ReportYes() : Messages.ReportNo();
        report.FileNameEncryption = Plan.UseFileNameEncryption ? Messages.ReportYes() : Messages.ReportNo();
        report.Compression = Plan.UseCompression ? Messages.ReportYes() : Messages.ReportNo();
        report.DateStart = SizeFormatter.FormatDateTime(GetLastNotificationTime());
        report.Duration = SizeFormatter.FormatTimeSpan(DateTime.Now.Subtract(GetLastNotificationTime()));
        report.Error = Status().Error == null ? string.Empty : Status().Error.ToString();
        report.Result = Status().Mode.ToString();
        report.FilesScanned = Status().TotalScannedFileCount;
        report.DataScanned = Status().TotalScannedFileSize;
        report.DataToBackup = Status().TotalDataSize;
        report.DataCopied = Status().TotalUploadedFileSize;
        report.FilesCopied = new List<ReportInfoJson>();
        report.FilesFailed = new List<ReportInfoErrorJson>();
        report.FilesPurged = new List<ReportInfoJson>();

        IList<OperationReport> files = ErrorReporter.GetHistory(base.Plan().ID,
            OperationTypes.All,
            false,
            true,
            false,
            GetLastNotificationTime(),
            null);

        string accountName = Plan.GetActualConnection().DisplayName;
        if (Plan.IsHybrid() && Plan.GetActualHybridConnection() != null)
        {
            accountName = Plan.GetActualHybridConnection().DisplayName;
            HistoryDatabase db;
            if (ErrorReporter.GetDatabaseAccessor() is HistoryDatabase)
            {
                db = (HistoryDatabase)ErrorReporter.GetDatabaseAccessor();
            }
            else
            {
                db = SqliteDatabaseAccessor.GetDatabaseUtil(base.Plan().GetActualConnection(), false);
            }

            int hybridId = db.GetConnectionId(base.Plan().GetActualHybridConnection());

            // For hybrid plans only history entries of the hybrid connection stay; its ID comes
            // from the reporter's HistoryDatabase, or else from the plan connection's SQLite
            // database.
            files = files.Where(f => f.GetConnectionId() == hybridId).ToList();
        }

        report.AccountName = accountName;

        foreach (OperationReport file in files)
        {
            if (file.GetOperation() == OperationTypes.Upload && string.IsNullOrEmpty(file.GetError()))
            {
                report.FilesCopied.Add(new ReportInfoJson() { FileName = file.GetFilePath(), Size = file.GetFileSize() });
            }
            else if (file.GetOperation() == OperationTypes.Delete)
            {
                // Purged entries are ReportInfoErrorJson objects with no Error set, added to a
                // list typed as ReportInfoJson.
                report.FilesPurged.Add(new ReportInfoErrorJson() { FileName = file.GetFilePath(), Size = file.GetFileSize() });
            }
            else if (!string.IsNullOrEmpty(file.GetError()))
            {
                report.FilesFailed.Add(new ReportInfoErrorJson()
                    { FileName = file.GetFilePath(), Size = file.GetFileSize(), Error = file.GetError() });
            }
        }

        Logger.Info((object)Messages.SerializeDetailedReport());
        {
            string reportJson = JsonSerializer<ReportUploadJson>.GetString(report, true);

            System.IO.File.WriteAllText(reportFile, reportJson);
        }
    }

    /// <summary>
    /// Builds the report as XML in memory and then transforms it with the XSLT stored in
    /// Resources.backup_detailed_report, writing the result over the temporary file. The history is
    /// filtered and classified as in the JSON report.
    /// </summary>
    private void SaveDetailedReportAsXml(string tempFile)
    {
        Logger.Info(Messages.SavingReportInXmlFormat(), tempFile);
        IList<OperationReport> files = ErrorReporter.GetHistory(base.Plan().ID,
            OperationTypes.All,
            false,
            true,
            false,
            GetLastNotificationTime(),
            null);

        // XML settings
        XmlWriterSettings xmlSettings = new XmlWriterSettings();
        xmlSettings.Indent = true;
        xmlSettings.IndentChars = Messages.XmlIndentSymbol();

        TextWriter tempXmlWriter = new StringWriter();
        using (XmlWriter xml = XmlWriter.Create(tempXmlWriter, xmlSettings))
        {
            xml.WriteStartElement(Messages.ReportRootElement());

            Logger.Info((object)Messages.GeneratingReportEntries());
            // The software attribute comes from the account type: the engine product name for the
            // two account checks, otherwise a fixed message value.
            if (EnvironmentInfo.IsGoogleAccount() || EnvironmentInfo.Is2GigBackupType())
            {
                xml.WriteAttributeString(Messages.ReportSoftware(), EngineSettings.ProductName);
            }
            else
            {
                xml.WriteAttributeString(Messages.ReportSoftware(), Messages.ReportSoftwareValue());
            }
            xml.WriteAttributeString(Messages.ReportPlan(), base.Plan().Name);
            xml.WriteAttributeString(Messages.ReportFull(), Plan.IsSimple ? Messages.ReportAttrYes() : Messages.ReportAttrNo());
            xml.WriteAttributeString(Messages.ReportDiff(), Plan.UseDifferentialUpload ? Messages.ReportAttrYes() : Messages.ReportAttrNo());
            xml.WriteAttributeString(Messages.ReportEncryption(), Plan.UseEncryption ? Messages.ReportAttrYes() : Messages.ReportAttrNo());
            xml.WriteAttributeString(Messages.ReportFileNameEncryption(), Plan.UseFileNameEncryption ? Messages.ReportAttrYes() : Messages.ReportAttrNo());
            xml.WriteAttributeString(Messages.ReportCompression(), Plan.UseCompression ? Messages.ReportAttrYes() : Messages.ReportAttrNo());

            string accountName = Plan.GetActualConnection().DisplayName;
            if (Plan.IsHybrid() && Plan.GetActualHybridConnection() != null)
            {
                accountName = Plan.GetActualHybridConnection().DisplayName;
                HistoryDatabase db;
                if (ErrorReporter.GetDatabaseAccessor() is HistoryDatabase)
                {
                    db = (HistoryDatabase)ErrorReporter.GetDatabaseAccessor();
                }
                else
                {
                    db = SqliteDatabaseAccessor.GetDatabaseUtil(base.Plan().GetActualConnection(), false);
                }

                int hybridId = db.GetConnectionId(base.Plan().GetActualHybridConnection());

                files = files.Where(f => f.GetConnectionId() == hybridId).ToList();
            }

            xml.WriteAttributeString(Messages.ReportAccount(), accountName);
            xml.WriteAttributeString(Messages.ReportDateStart(), SizeFormatter.FormatDateTime(GetLastNotificationTime()));
            xml.WriteAttributeString(Messages.ReportDuration(), SizeFormatter.FormatTimeSpan(DateTime.Now.Subtract(GetLastNotificationTime())));
            // The result attribute holds the status error text and is empty when there is no
            // error.
            xml.WriteAttributeString(Messages.ReportResult(), (Status().Error == null) ? string.Empty : Status().Error.ToString());

            xml.WriteAttributeString(Messages.ReportFilesDeleted(), Status().TotalDeletedFileCount.ToString());
            xml.WriteAttributeString(Messages.ReportErrors(), GetFailedFileCount().ToString());
            xml.WriteAttributeString(Messages.ReportFilesScanned(), Status().TotalScannedFileCount.ToString());
            xml.WriteAttributeString(Messages.ReportDataScanned(), Status().TotalScannedFileSize.ToString());
            xml.WriteAttributeString(Messages.ReportFilesToBackup(), GetFilesToBackupCount().ToString());
            xml.WriteAttributeString(Messages.ReportDataToBackup(), Status().TotalDataSize.ToString());
            xml.WriteAttributeString(Messages.ReportFilesCopied(), Status().TotalUploadedFileCount.ToString());
            xml.WriteAttributeString(Messages.ReportDataCopied(), Status().TotalUploadedFileSize.ToString());

            // files
            Logger.Info((object)Messages.WritingDetailedReportEntries());
            foreach (OperationReport file in files)
            {
                if (file.GetOperation() == OperationTypes.Upload && string.IsNullOrEmpty(file.GetError()))
                {
                    xml.WriteStartElement(Messages.ReportAttrSize());
                    xml.WriteAttributeString(Messages.ReportAttrSize(), file.GetFileSize().ToString());
                    xml.WriteCData(file.GetFilePath());
                    xml.WriteEndElement();
                }
                else if (file.GetOperation() == OperationTypes.Delete)
                {
                    xml.WriteStartElement(Messages.ReportElementDeletedFile());
                    xml.WriteAttributeString(Messages.ReportAttrSize(), file.GetFileSize().ToString());
                    xml.WriteCData(file.GetFilePath());
                    xml.WriteEndElement();
                }
                else if (!string.IsNullOrEmpty(file.GetError()))
                {
                    // A failed entry that cannot be written is logged and skipped, so one bad path
                    // or error text does not stop the report.
                    try
                    {
                        xml.WriteStartElement(Messages.ReportElementFailedFile());
                        xml.WriteCData(file.GetFilePath());
                        xml.WriteStartElement(Messages.ReportElementFailedReason());
                        xml.WriteCData(file.GetError());
                        xml.WriteEndElement();
                        xml.WriteEndElement();
                    }
                    catch (Exception e)
                    {
                        Logger.Error((object)(Messages.DetailedReportFileWillBeSkipped() + file.GetError()), e);
                    }
                }
            }

            // Deletions that retention delayed are listed with their size and the days left,
            // counted against the plan's actual retention delay.
            if (_resultDeletings != null)
            {
                foreach (RetentionItem file in _resultDeletings)
                {
                    xml.WriteStartElement(Messages.ReportAttrDays());
                    xml.WriteAttributeString(Messages.ReportAttrSize(), file.GetSize().ToString());
                    xml.WriteAttributeString(Messages.ReportAttrDays(),
                        file.DaysLeft(Plan.ActualRetentionDelay).ToString());
                    xml.WriteCData(file.GetPath());
                    xml.WriteEndElement();
                }
            }

            xml.WriteEndElement();
            // Flush pushes everything into the StringWriter before its text is read for the
            // transform.
            xml.Flush();
        }

        Logger.Info((object)Messages.ApplyingXslTransformation());
        // generate HTML
        using (TextReader input = new StringReader(tempXmlWriter.ToString()))
        {
            XslCompiledTransform transformer = new XslCompiledTransform();
            using (TextReader resources = new StringReader(Resources.backup_detailed_report))
            {
                using (XmlReader xsltSource = XmlReader.Create(resources))
                {
                    transformer.Load(xsltSource);

                    using (StreamWriter sw = DiskFileManager.CreateWriter(tempFile))
                    {
                        // The in-memory XML becomes an XPath document and is transformed with an
                        // empty argument list into the writer for the temporary file.
                        XPathDocument transform = new XPathDocument(input);
                        XPathNavigator source = transform.CreateNavigator();
                        XsltArgumentList argsList = new XsltArgumentList();
                        transformer.Transform(source, argsList, sw);
                    }
                }
            }

            tempXmlWriter.Dispose();
        }
    }

    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// The report is uploaded before the operations list is cleared and before FatalException is
    /// reset, then the base finish steps run.
    /// </summary>
    protected override void OnBeforeFinish()
    {
        UploadDetailedReport();

        if (UploadManager != null)
        {
            UploadManager.GetOperations().Clear();
        }

        FatalException = null;

        base.OnBeforeFinish();
    }

    #region Notification

    /// <summary>
    /// Sends the finish notification through the backup notification web proxy. It returns early
    /// without a plan, status or connection. A false result is logged only when the request is
    /// meant to reach the end user.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {
        if (base.Plan() == null || Status() == null)
        {
            return;
        }

        if (PlanConnection == null)
        {
            return;
        }

        // -1 stands for no differential data. The uploaded size is used only when differential
        // upload is on and the connection supports it for the plan's mode, simple or advanced.
        long diffFileSize = -1;
        if (Plan.UseDifferentialUpload)
        {
            if (Plan.IsSimple && PlanConnection.IsSupportSimpleDifferential ||
                !Plan.IsSimple && PlanConnection.IsSupportAdvancedDifferential)
            {
                diffFileSize = Status().TotalUploadedFileSize;
            }
        }

        int failedFiles = GetFailedFileCount();

        TorbeRo.Client.SG.MBS.BackupNotificationFiles request =
            new TorbeRo.Client.SG.MBS.BackupNotificationFiles();
        FillClientNotification(request);

        request.FilesCopied = Status().TotalUploadedFileCount;
        request.FilesFailed = failedFiles;
        request.FilesScanned = Status().TotalScannedFileCount;
        request.FilesToBackup = GetFilesToBackupCount();
        request.DataCopied = Status().TotalUploadedFileSize;
        request.DataToBackup = Status().TotalDataSize;
        request.DataScanned = Status().TotalScannedFileSize;
        request.DiffDataToBackup = diffFileSize;
        request.DetailedReportUrl = _detailedReportUrl;
        request.DaysLeftToDelete = DeletionDelayForReport;
        // Unlike the email and SMTP senders, this request carries no import information.
        request.ImportBackupPlanInfo = null;
        request.IsRealTime = IsRealTime();

        // DaysLeftToPurge is the smallest days-left value among delayed items, raised to at least
        // 1. Items with 5, 0 and -2 days give -2, which becomes 1.
        if (_resultDeletings != null && _resultDeletings.Count > 0)
        {
            request.DelayPurgeFiles = _resultDeletings.Count;
            request.DaysLeftToPurge = _resultDeletings.Min(n => n.DaysLeft(Plan.ActualRetentionDelay));
            if (request.DaysLeftToPurge < 1)
            {
                request.DaysLeftToPurge = 1;
            }
        }

        if (!TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy.BackupFilesNotification(request, CancelToken)
            && request.SendNotificationToEndUser)
        {
            Logger.Error(Messages.NotificationErrorHttpReport());
        }
    }

    /// <summary>
    /// Builds the web-service notification for email with the same counters, differential size and
    /// purge values as the common notification. It adds the import info and marks the object type
    /// as File.
    /// </summary>
    protected override void SendEmailNotification()
    {
        if (base.Plan() == null || Status() == null)
        {
            return;
        }

        if (PlanConnection == null)
        {
            return;
        }

        long diffFileSize = -1;
        if (Plan.UseDifferentialUpload)
        {
            if (Plan.IsSimple && PlanConnection.IsSupportSimpleDifferential ||
                !Plan.IsSimple && PlanConnection.IsSupportAdvancedDifferential)
            {
                diffFileSize = Status().TotalUploadedFileSize;
            }
        }

        int failedFiles = GetFailedFileCount();

        TorbeRo.Backup.Engine.WebService.BackupNotificationFiles request =
            new TorbeRo.Backup.Engine.WebService.BackupNotificationFiles();
        FillWebNotification(request);

        request.FilesCopied = Status().TotalUploadedFileCount;
        request.FilesFailed = failedFiles;
        request.FilesScanned = Status().TotalScannedFileCount;
        request.FilesToBackup = GetFilesToBackupCount();
        request.DataCopied = Status().TotalUploadedFileSize;
        request.DataToBackup = Status().TotalDataSize;
        request.DataScanned = Status().TotalScannedFileSize;
        request.DiffDataToBackup = diffFileSize;
        request.DetailedReportUrl = _detailedReportUrl;
        request.DaysLeftToDelete = DeletionDelayForReport;
        request.ImportBackupPlanInfo = ImportInfo;

        request.BackupObjectType = TorbeRo.Backup.Engine.WebService.BackupObjectTypes.File;

        if (_resultDeletings != null && _resultDeletings.Count > 0)
        {
            request.DelayPurgeFiles = _resultDeletings.Count;
            request.DaysLeftToPurge = _resultDeletings.Min(n => n.DaysLeft(Plan.ActualRetentionDelay));
            if (request.DaysLeftToPurge < 1)
            {
                request.DaysLeftToPurge = 1;
            }
        }

        Notification.BackupFilesNotification(request);
    }

    /// <summary>
    /// Sends the SMTP report with the same counters. ImportInfo, when present, also supplies the
    /// import fields sent with the report.
    /// </summary>
    protected override void SendSmtpNotification()
    {
        if (base.Plan() == null || Status() == null)
        {
            return;
        }

        if (PlanConnection == null)
        {
            return;
        }

        long diffFileSize = -1;
        if (Plan.UseDifferentialUpload)
        {
            if (Plan.IsSimple && PlanConnection.IsSupportSimpleDifferential ||
                !Plan.IsSimple && PlanConnection.IsSupportAdvancedDifferential)
            {
                diffFileSize = Status().TotalUploadedFileSize;
            }
        }

        int failedFiles = GetFailedFileCount();

        TorbeRo.Backup.Engine.WebService.BackupNotificationFiles request =
            new TorbeRo.Backup.Engine.WebService.BackupNotificationFiles();
        FillWebNotification(request);

        request.FilesCopied = Status().TotalUploadedFileCount;
        request.FilesFailed = failedFiles;
        request.FilesScanned = Status().TotalScannedFileCount;
        request.FilesToBackup = GetFilesToBackupCount();
        request.DataCopied = Status().TotalUploadedFileSize;
        request.DataToBackup = Status().TotalDataSize;
        request.DataScanned = Status().TotalScannedFileSize;
        request.DiffDataToBackup = diffFileSize;
        request.DetailedReportUrl = _detailedReportUrl;
        request.DaysLeftToDelete = DeletionDelayForReport;
        request.ImportBackupPlanInfo = ImportInfo;

        if (_resultDeletings != null && _resultDeletings.Count > 0)
        {
            request.DelayPurgeFiles = _resultDeletings.Count;
            request.DaysLeftToPurge = _resultDeletings.Min(n => n.DaysLeft(Plan.ActualRetentionDelay));
            if (request.DaysLeftToPurge < 1)
            {
                request.DaysLeftToPurge = 1;
            }
        }

        bool importBackupToDisk = false;
        string importPlanStatus = string.Empty;
        string importJobId = string.Empty;
        string importJobCreatedOn = string.Empty;
        string importLocationStatus = string.Empty;
        string importJobProgress = string.Empty;
        if (ImportInfo != null)
        {
            importBackupToDisk = ImportInfo.IsAWSUsed;
            // This line also writes the ImportBackupToDisk member, which IsRealTime reads, so it
            // can change the real-time result for the rest of the run.
            ImportBackupToDisk = ImportInfo.ImportBackupToDisk;
            importPlanStatus = ImportInfo.ImportBackupPlanStatus.ToString();
            importJobId = ImportInfo.JobID;
            importJobCreatedOn = ImportInfo.JobCreationDate.ToString();
            importLocationStatus = ImportInfo.ImportDeviceLocationStatus.ToString();
            importJobProgress = ImportInfo.ImportJobProgressStatus.ToString();
        }

        // The purge values computed for the request are copied into the report before it is sent.
        BackupReportClient report = BuildReport();
        report.SetDelayPurgeFiles(request.DelayPurgeFiles);
        report.SetDaysLeftToPurge(request.DaysLeftToPurge);
        report.Send(Status().TotalUploadedFileCount,
            failedFiles,
            Status().TotalScannedFileCount,
            Status().TotalFileCount,
            Status().TotalUploadedFileSize,
            Status().TotalDataSize,
            Status().TotalScannedFileSize,
            -1,
            DeletionDelayForReport,
            diffFileSize,
            importBackupToDisk, ImportBackupToDisk,
            importPlanStatus, importJobId, importJobCreatedOn,
            importLocationStatus,
            importJobProgress,
            _detailedReportUrl);
    }

    /// <summary>
    /// Builds the event log text: product, version, plan, destination, storage, elapsed time, any
    /// notification account and email, then counts, sizes, status, deletion delay and pre- or
    /// post-actions.
    /// </summary>
    protected override string GetEventLogMessage()
    {
        StringBuilder content = new StringBuilder();

        content.Append(Messages.EmailApplicationName());
        content.Append(EngineSettings.ProductName);
        content.Append(Environment.NewLine);
        content.Append(Messages.EmailVersion());
        content.Append(EngineSettings.GetEngineVersion());
        content.Append(Environment.NewLine);
        content.Append(Messages.EmailPlanName());
        content.Append(base.Plan().Name);
        content.Append(Environment.NewLine);
        content.Append(Messages.Destination());
        content.Append(base.Plan().GetActualConnection().BackupPath);
        content.Append(Environment.NewLine);
        content.Append(Messages.StorageUrl());
        content.Append(base.Plan().GetActualConnection().Bucket);
        content.Append(Environment.NewLine);
        content.Append(Environment.NewLine);

        content.Append(Messages.ElapsedTime());
        content.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
        content.Append(Environment.NewLine);

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            content.Append(Messages.AccountName());
            content.Append(EngineSettings.Instance.NotificationSettings.UserName);
            content.Append(Environment.NewLine);
        }

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            content.Append(Messages.Email());
            content.Append(EngineSettings.Instance.NotificationSettings.Email);
            content.Append(Environment.NewLine);
        }

        content.Append(Environment.NewLine);

        content.Append(Messages.ScannedFilesFolders());
        content.Append(Status().TotalScannedFileCount);
        content.Append(Environment.NewLine);

        content.Append(Messages.FilesFoldersToBackup());
        content.Append(GetFilesToBackupCount());
        content.Append(Environment.NewLine);

        content.Append(Messages.FilesFoldersBackedUp());
        content.Append(Status().TotalUploadedFileCount);
        content.Append(Environment.NewLine);

        int failedFiles = GetFailedFileCount();
        content.Append(Messages.FilesFoldersFailedToBackup());
        content.Append(failedFiles);
        content.Append(Environment.NewLine);

        content.Append(Environment.NewLine);

        content.Append(Messages.ScannedData());
        content.Append(Status().TotalScannedFileSize);
        content.Append(Environment.NewLine);

        content.Append(Messages.DataToBackup());
        content.Append(Status().TotalDataSize);
        content.Append(Environment.NewLine);

        content.Append(Messages.DataBackedUp());
        content.Append(Status().TotalUploadedFileSize);
        content.Append(Environment.NewLine);

        long diffFileSize = -1;
        if (Plan.UseDifferentialUpload)
        {
            if (Plan.IsSimple && PlanConnection.IsSupportSimpleDifferential ||
                !Plan.IsSimple && PlanConnection.IsSupportAdvancedDifferential)
            {
                diffFileSize = Status().TotalUploadedFileSize;
            }
        }
        // The differential line appears only when a differential size above zero was found.
        if (diffFileSize > 0)
        {
            content.Append(Messages.DataToBackupDifferential());
            content.Append(diffFileSize);
            content.Append(Environment.NewLine);
        }

        content.Append(Environment.NewLine);

        content.Append(Messages.Status());
        content.Append(GetBackupStatusText());
        content.Append(Environment.NewLine);
        content.Append(Environment.NewLine);

        int deletionDelay = DeletionDelayForReport;
        // The deletion delay is printed only when it is a real number of days; 0 and the
        // int.MaxValue marker are left out.
        if (deletionDelay > 0 && deletionDelay < int.MaxValue)
        {
            content.AppendFormat(Messages.DeletingDelayAfter(), deletionDelay);
            content.Append(Environment.NewLine);
            content.Append(Environment.NewLine);
        }

        if (base.Plan().Actions != null)
        {
            bool anyActionExecuted = false;
            // An action is listed only when it exists, is enabled and was executed. One blank line
            // follows when at least one is printed.
            if (base.Plan().Actions.Pre != null && base.Plan().Actions.Pre.Enabled && base.Plan().Actions.Pre.Executed)
            {
                content.AppendFormat(Messages.PreActionExecutedCommand(), base.Plan().Actions.Pre.CommandLine);
                content.Append(Environment.NewLine);
                content.AppendFormat(Messages.PreActionExecutedStatus(),
                    base.Plan().Actions.Pre.Failed ? Messages.ActionFailed() : Messages.ActionSucceeded());
                content.Append(Environment.NewLine);
                anyActionExecuted = true;
            }

            if (base.Plan().Actions.Post != null && base.Plan().Actions.Post.Enabled && base.Plan().Actions.Post.Executed)
            {
                content.AppendFormat(Messages.PostActionExecutedCommand(), base.Plan().Actions.Post.CommandLine);
                content.Append(Environment.NewLine);
                content.AppendFormat(Messages.PostActionExecutedStatus(),
                    base.Plan().Actions.Post.Failed ? Messages.ActionFailed() : Messages.ActionSucceeded());
                content.Append(Environment.NewLine);
                anyActionExecuted = true;
            }

            if (anyActionExecuted)
            {
                content.Append(Environment.NewLine);
            }
        }

        return content.ToString();
    }

    #endregion

    /// <summary>
    /// Pauses retention work while the run is paused.
    /// </summary>
    private void OnRetentionProgress(object sender, EventArgs e)
    {
        WaitIfPaused(Messages.RetentionInProgress());
    }

    /// <summary>
    /// Pauses the upload queue's idle handling while the run is paused.
    /// </summary>
    private void OnUploadIdle(object sender, EventArgs e)
    {
        WaitIfPaused(Messages.UploadInProgress());
    }

    private void OnSettingsUploaded(object sender, EventArgs e)
    {
        WaitIfPaused(Messages.SettingsUploadInProgress());
    }

    /// <summary>
    /// Each settings item that is processed is checked against the file size limit.
    /// </summary>
    private void OnSettingsItemProcessed(object sender, EventArgs<BackupItem> e)
    {
        CheckFileSizeLimit(e.Params);
    }

    /// <summary>
    /// Fields shared by the JSON reports. The DataMember Order values fix the member order within
    /// this contract: 1 to 7 first, then Error at 999 and FilesFailed at 1003.
    /// </summary>
    [Serializable]
    [Obfuscation]
    [DataContract]
    public class ReportBaseJson
    {
        [DataMember(Order = 1)]
        public string PlanName { get; set; }

        [DataMember(Order = 2)]
        public string ComputerName { get; set; }

        [DataMember(Order = 3)]
        public string BuildVersion { get; set; }

        [DataMember(Order = 4)]
        public string DateStart { get; set; }

        [DataMember(Order = 5)]
        public string Duration { get; set; }

        [DataMember(Order = 6)]
        public string Result { get; set; }

        [DataMember(Order = 7)]
        public string AccountName { get; set; }

        [DataMember(Order = 999)]
        public string Error { get; set; }

        [DataMember(Order = 1003)]
        public List<ReportInfoErrorJson> FilesFailed { get; set; }
    }

    /// <summary>
    /// Contract that SaveDetailedReportAsJson fills. Settings come at orders 10 to 12, totals at
    /// 100 to 104 and file lists at 1001 and 1002.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obfuscation]
    public class ReportUploadJson : ReportBaseJson
    {
        [DataMember(Order = 10)]
        public string Encryption { get; set; }

        [DataMember(Order = 11)]
        public string FileNameEncryption { get; set; }

        [DataMember(Order = 12)]
        public string Compression { get; set; }

        [DataMember(Order = 100)]
        public int FilesScanned { get; set; }

        [DataMember(Order = 101)]
        public long DataScanned { get; set; }

        [DataMember(Order = 103)]
        public long DataToBackup { get; set; }

        [DataMember(Order = 104)]
        public long DataCopied { get; set; }

        [DataMember(Order = 1001)]
        public List<ReportInfoJson> FilesCopied { get; set; }

        [DataMember(Order = 1002)]
        public List<ReportInfoJson> FilesPurged { get; set; }
    }

    /// <summary>
    /// Restore counterpart of the upload report, with restore totals and a list of copied files.
    /// </summary>
    [Serializable]
    [Obfuscation]
    [DataContract]
    public class ReportDownloadJson : ReportBaseJson
    {
        [DataMember(Order = 104)]
        public long DataToRestore { get; set; }

        [DataMember(Order = 106)]
        public long DataCopied { get; set; }

        [DataMember(Order = 1001)]
        public List<ReportInfoJson> FilesCopied { get; set; }
    }

    [Serializable]
    [DataContract]
    [Obfuscation]
    public class ReportInfoJson
    {
        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long Size { get; set; }
    }

    /// <summary>
    /// File entry with an error text; SaveDetailedReportAsJson uses it for failed and purged files.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obfuscation]
    public class ReportInfoErrorJson : ReportInfoJson
    {
        [DataMember]
        public string Error { get; set; }
    }

    /// <summary>
    /// File entry that also carries a number of days as text.
    /// </summary>
    [Serializable]
    [DataContract]
    [Obfuscation]
    public class ReportInfoDelayFileJson : ReportInfoJson
    {
        [DataMember]
        public string Days { get; set; }
    }
}
