/*
 * Runs a system-image backup under a machine-wide named mutex. RunBackupWork sets the order of the
 * stages and calls FillFromMirrorAndSaveIndex. That method transfers the plan's subjects to the
 * target path, then queues the host's image folder for upload, then uploads a metadata record. It
 * then optionally deletes the local copy and finally marks the record as the current backup. The
 * item-processed and file-uploaded handlers both feed RegisterFileVersion, which fills the shared
 * _systemImageBackupData record. The notifications later read that record, and ResolveFinalStatus
 * turns remote-target problems or a stored _error into CompletedWithErrors.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Backup.Engine.WindowsServer;
using TorbeRo.Base;
using TorbeRo.Client.Options;
using Mbs = TorbeRo.Client.SG.MBS;
using WebService = TorbeRo.Backup.Engine.WebService;
using Messages = LocalizedStrings.Messages;

internal class SystemImageBackupTask : CloudBackupEngine
{
  /// <summary>
  /// Kept as the typed plan so system-image settings such as target path, kind and compression can
  /// be read without casts.
  /// </summary>
  private readonly BackupSystemImagePlan _backupSystemImagePlan;
  /// <summary>
  /// Created only when FillFromMirrorAndSaveIndex runs uninterrupted and stays null otherwise,
  /// which is why ResolveFinalStatus and Dispose check it for null.
  /// </summary>
  private BackupSession _remoteTargetManager;
  /// <summary>
  /// Holds a failure that must not abort the run, namely failing to delete the old target folder.
  /// ResolveFinalStatus turns it into CompletedWithErrors.
  /// </summary>
  private Exception _error;
  private Mutex _singleInstanceMutex;
  /// <summary>
  /// Set only after the mutex is actually acquired, so Dispose knows whether ReleaseMutex may be
  /// called.
  /// </summary>
  private bool _singleInstanceMutexOwned;
  /// <summary>
  /// Cancelled from Interrupt, together with the base interrupt, while the status lock is held.
  /// </summary>
  private readonly CancellationState _internalCTS = new CancelableHandle();
  /// <summary>
  /// Collects the file list and size totals of this run. RunBackupWork swaps in a fresh instance
  /// for the hybrid copy.
  /// </summary>
  private SystemImageBackupData _systemImageBackupData = new SystemImageBackupData();
  /// <summary>
  /// Starts empty, so the first non-empty transfer status text is always logged and saved.
  /// </summary>
  private string _lastTransferStatus = string.Empty;

  #region Constructors (1)

  public SystemImageBackupTask(BackupSystemImagePlan plan)
    : base(plan)
  {
    _backupSystemImagePlan = plan;
    // Saved at construction so the run shows CheckingForChanges before any work starts.
    Status().Save(ExecutionStatus.CheckingForChanges);
  }

  #endregion Constructors

  protected override void LogConnectionInfo()
  {
    base.LogConnectionInfo();
    Logger.Info(Messages.LabelInstanceName(), _backupSystemImagePlan.InstanceName);
  }

  protected override void LogRunSummary()
  {
    try
    {
      base.LogRunSummary();
      // Any failure while writing this summary is only logged as a warning, so it cannot change
      // the outcome of the run.
      Logger.Info(Messages.MsgSuccessfullyFinishingBackupExecution(), Status().TotalUploadedFileCount,
                  SizeFormatter.ToStorageSize(Status().TotalUploadedFileSize), Status().TotalDeletedFileCount,
                  Status().TotalFailedFileCount);
    }
    catch (Exception ex)
    {
      Logger.Warn(Messages.ErrorWritingEndOfExecutionMessage(), ex);
    }
  }

  #region Methods (1)

  /// <summary>
  /// Adds the file version to the system image backup data.
  /// </summary>
  /// <param name="fileVersion">The file.</param>
  public void RegisterFileVersion(FileVersion fileVersion)
  {
    // An item failed before its upload (over the licence space limit) has no version.
    if (fileVersion == null)
      return;

    // Configuration and report items go through the same upload path but are not part of the
    // image, so they are kept out of the file list and the size totals.
    if (fileVersion.HistoryPath.StartsWith(HistoryPathHelper.ConfigurationFolderName))
      return;

    if (fileVersion.HistoryPath.StartsWith(HistoryPathHelper.ReportFolderName))
      return;

    var sysiFile = new SystemImageFile();
    sysiFile.DatabaseID = fileVersion.DBId;
    sysiFile.DateModifiedUTC = fileVersion.ModifyDateUTC;
    sysiFile.HistoryPath = fileVersion.HistoryPath;

    _systemImageBackupData.Files.Add(sysiFile);
    // Compressed size is always added, but original size only when known, so OriginalSize can fall
    // short of the true total if some versions lack it.
    _systemImageBackupData.CompressedSize += fileVersion.CompressedSize;

    if (fileVersion.OriginalSize != null)
      _systemImageBackupData.OriginalSize += fileVersion.OriginalSize.Value;
  }

  #endregion Methods

  protected override void RunBackupWork()
  {
    try
    {
      // If the named mutex cannot be taken, a StoreException ends the run, and the owned flag
      // stays false so Dispose only closes the handle.
      _singleInstanceMutex = MutexHelper.Create(Messages.SystemImagePlanMutexName());
      if (!MutexHelper.TryAcquire(_singleInstanceMutex, 0))
        throw new StoreException(Resources.errorAnotherSystemImageBackupPlanIsRunning);
      _singleInstanceMutexOwned = true;

      var needRecreateFullIndex = false;
      var recreateFullIndex = false;

      // ProcessSnowballImport can set either flag; a false return ends the run here, before any
      // preparation.
      if (!ProcessSnowballImport(ref needRecreateFullIndex, ref recreateFullIndex)) return;

      PrepareBackup();
      if (recreateFullIndex)
        UpdateTrackerPlan();

      // When the full index has to be rebuilt, history versions are uploaded instead of a new
      // image, and the retention deletes at the end are skipped.
      if (needRecreateFullIndex)
        UploadHistoryVersions();
      else
        FillFromMirrorAndSaveIndex();

      FinishImport();

      if (Plan().IsHybrid())
      {
        // For hybrid plans the local record is set aside and a fresh one is used during
        // RunHybridCopy. Afterwards only the encryption flag, compression flag and create date are
        // copied back; the file list and sizes stay those of the hybrid copy.
        var systemBackupData = _systemImageBackupData;
        _systemImageBackupData = new SystemImageBackupData();
        RunHybridCopy();

        //restore data from local;
        _systemImageBackupData.Encrypted = systemBackupData.Encrypted;
        _systemImageBackupData.Compressed = systemBackupData.Compressed;
        _systemImageBackupData.CreateDateUTC = systemBackupData.CreateDateUTC;
      }

      // Retention deletes run only after an uninterrupted run that did not rebuild the index.
      if (InterruptedReason == EngineInterruptedReason.None && !needRecreateFullIndex)
        DeleteOldVersions();
    }
    catch (OperationCanceledException)
    {
      //do nothing
    }
  }

  private void FillFromMirrorAndSaveIndex()
  {
    string targetFolderLogin = null;
    string targetFolderPassword = null;
    // If a network share matches the target path, it is connected and its credentials are passed
    // to the transfer. Otherwise login and password stay null.
    NetworkCredentialsSettings share = EngineSettings.Instance.FindShare(_backupSystemImagePlan.TargetPath);
    if (share != null)
    {
      share.Connect();
      targetFolderLogin = share.Login;
      targetFolderPassword = share.Password;
    }

    // When bit 2 of TestMode is set, the transfer stage is skipped and whatever already sits in
    // the target folder is uploaded as is.
    if ((EngineSettings.Instance.TestMode & 2) != 2)
    {
      using (var session = FileTransferSession.Create())
      {
        session.AddStatusChangedHandler(OnTransferStatusChanged);
        var subjects = _backupSystemImagePlan.GetBackupSubjects();
        session.RunBackup(session.CreateSubjectList(subjects), _backupSystemImagePlan.BackupTarget, _backupSystemImagePlan.TargetPath, targetFolderLogin, targetFolderPassword, CancelToken);
      }
    }

    // Clear the description: it may still hold a status string from the transfer stage
    Status().Description = string.Empty;
    Status().Save();

    // Switches a process-wide advanced option to synchronous file transfer before the upload queue
    // is built.
    AppHost.GetInstance().GetSettings().AdvancedOptions.UseSynchronousTransferForFiles = true;

    _systemImageBackupData.Kind = _backupSystemImagePlan.SystemImageBackupKind;
    _systemImageBackupData.Compressed = _backupSystemImagePlan.UseCompression;
    _systemImageBackupData.Encrypted = _backupSystemImagePlan.UseEncryption;
    // Taken after the transfer ends; the same value later becomes the change date of the uploaded
    // metadata file.
    _systemImageBackupData.CreateDateUTC = DateTime.UtcNow;
    BackupFileSettings settings = CreateBackupOptions();
    // Each later stage rechecks InterruptedReason, so an interrupt stops further work at the next
    // check while the method still runs through to its end.
    if (InterruptedReason == EngineInterruptedReason.None)
    {
      // Image content is uploaded only as explicitly added items (include filter), without VSS or
      // a fast NTFS scan; differential upload follows the plan.
      settings.BackupEmptyFolders = false;
      settings.BackupFilter.FilterType = FilterTypes.Include;
      settings.IsSimple = false;
      settings.UseVSSFullMode = false;
      settings.AlwaysUseVSS = false;
      settings.UseFastNtfsScan = false;
      settings.UseVSSForDifferentialUpload = false;
      settings.UseDifferentialUpload = _backupSystemImagePlan.UseDifferentialUpload;

      PlanConnection.SetBackupOptions(true, settings);
      UploadManager = new UploadQueue(Plan().ID, History, Status());
      UploadManager.UseInProcessFields(false);
      UploadManager.AddItemProcessedHandler(OnItemProcessed);
      _remoteTargetManager = CreateSearch(settings, IsGfsJobSelected, null);
      _remoteTargetManager.AddFileUploadedHandler(OnFileUploaded);
    }

    // For example, TargetPath "D:\Images\" is trimmed to "D:\Images", the suffix is appended, and
    // then the content folder and this machine's host name are added; the image must sit in that
    // host folder.
    var contentPath = BackupPathHelper.Combine(_backupSystemImagePlan.TargetPath.TrimEnd('\\') + Messages.TargetPathSuffix(), Messages.ContentFolderName());
    var backupTargetFolder = BackupPathHelper.Combine(contentPath, Dns.GetHostName());

    string backupFolder = string.Empty;
    if (InterruptedReason == EngineInterruptedReason.None)
    {
      // A missing host folder is fatal. The content folder and its subfolders are logged first to
      // show where images do exist.
      if (!ArchiveStore.DirectoryExists(backupTargetFolder))
      {
        Logger.Warn(Messages.LogFolderCreated(), backupTargetFolder);
        if (ArchiveStore.DirectoryExists(contentPath))
        {
          Logger.Warn(Messages.LogContentFolderIsExists(), contentPath);
          foreach (var subBackupTargetFolder in ArchiveStore.GetDirectories(contentPath))
          {
            Logger.Warn(Messages.LogSubfoldersInContentFolderExists(), subBackupTargetFolder);
          }
        }
        else
        {
          Logger.Warn(Messages.LogContentFolderNotFound());
        }
        throw new Exception(Messages.ErrorBackupTargetPathWasNotFoundInEndPoint());
      }

      // Exactly one plan-hash folder must match; zero or several matches are fatal and each match
      // is logged. The folder's name is kept in the record.
      string[] folders = ArchiveStore.FindDirectories(backupTargetFolder, Messages.PlanHashFolderPattern());
      if (folders.Length != 1)
      {
        Logger.Warn(Messages.ErrorFolderWasNotFound());

        foreach (string folder in folders)
        {
          Logger.Warn(Messages.LogSubfoldersInContentFolderExists(), folder);
        }
        throw new Exception(Messages.ErrorPlanHashFolderWasNotFound());
      }

      backupFolder = folders[0];
      _systemImageBackupData.BackupFolderName = BackupPathHelper.GetName(backupFolder);
    }

    if (InterruptedReason == EngineInterruptedReason.None)
    {
      // Every subfolder of the host folder is queued. The plan-hash folder gets a fixed display
      // title, other folders keep their own names, and loose files in the host folder follow.
      foreach (string dir in ArchiveStore.GetDirectories(backupTargetFolder))
      {
        if (string.Compare(dir, backupFolder, StringComparison.OrdinalIgnoreCase) == 0)
          _remoteTargetManager.AddUploadTask(new FileUploadItem(backupFolder, ItemFactory.Create(true, Messages.LabelContentSelectedFolderTitle()), CancelToken), false);
        else
          _remoteTargetManager.AddUploadTask(new FileUploadItem(dir, ItemFactory.Create(true, BackupPathHelper.GetName(dir)), CancelToken), false);
      }

      foreach (string file in ArchiveStore.GetFiles(backupTargetFolder))
      {
        _remoteTargetManager.AddUploadTask(new FileRequest(file, ItemFactory.Create(true, BackupPathHelper.GetName(file)), CancelToken), false);
      }
      if (InterruptedReason == EngineInterruptedReason.None && ShouldSavePlanInCloud())
      {
        ((BackupRunner2)this).SaveSettingsFiles(_remoteTargetManager);
      }
    }

    UploadManager.RemoveTempFolder();

    if (InterruptedReason == EngineInterruptedReason.None)
    {
      // Runs after the content is queued; a second call after the metadata file is queued handles
      // that file in its own pass.
      UploadManager.PrepareProcessTables();
    }

    // Decides whether this run counts as a complete image, because metadata upload, local cleanup
    // and the history update all depend on it.
    bool allFilesUploaded = AllFilesUploaded();
    if (InterruptedReason == EngineInterruptedReason.None)
    {
      if (allFilesUploaded)
      {
        string metadataFile = BackupPathHelper.GetTempFileName();
        // The record is serialized to a temp XML file. Encryption is switched off and the options
        // reapplied before queuing, so the metadata is uploaded unencrypted even though the record
        // still reports Encrypted from the plan.
        SerializeHelper<SystemImageBackupData>.ToXml(metadataFile, _systemImageBackupData, null, false);
        new BackupMetadataFile(metadataFile).SetChangeDate(_systemImageBackupData.CreateDateUTC);
        settings.UseEncryption = false;

        PlanConnection.SetBackupOptions(true, settings);
        _remoteTargetManager.AddUploadTask(new FileRequest(metadataFile, ItemFactory.Create(true, ItemFactory.SystemImageInfoName()), CancelToken), false);
        UploadManager.PrepareProcessTables();

        try
        {
          // A leftover temp file is only logged as a warning and does not fail the run.
          DiskFileManager.DeleteFile(metadataFile);
        }
        catch (Exception er)
        {
          Logger.Warn(Messages.ErrorCannotDeleteTempInfoFile(), er);
        }
      }
    }

    if (InterruptedReason == EngineInterruptedReason.None)
    {
      // Local content is removed only after a complete upload and only when the plan asks for it.
      // A delete failure goes into _error, so the run ends CompletedWithErrors instead of
      // throwing.
      if (allFilesUploaded && _backupSystemImagePlan.RemoveFilesFromTarget)
      {
        Logger.Info(Messages.LogDeleteOldContent(), backupTargetFolder);
        try
        {
          ArchiveStore.DeleteDirectory(backupTargetFolder, true);
        }
        catch (Exception er)
        {
          Logger.Warn(string.Format(Messages.ErrorCannotDeleteOldFolder(), backupTargetFolder), er);
          _error = er;
        }
      }
    }

    if (InterruptedReason == EngineInterruptedReason.None)
    {
      if (allFilesUploaded)
      {
        // Only a complete, uninterrupted run is recorded in history as the current backup.
        History.SetCurrentBackup(_systemImageBackupData);
      }
    }
  }

  protected override void PrepareDeletes(ProcessingArgs args)
  {
    // Stale history entries are removed first so the retention list is built from the remaining
    // versions.
    Transfer.DeleteHistoryNotInPendingFiles();
    List<BrowseItem> fileVersionList = GetDeleteCommands(Transfer, _backupSystemImagePlan.GetRetentionPolicy());

    if (Plan().IsHybrid())
    {
      // Hybrid plans add the local delete items from the parameterless overload; a null result
      // adds nothing.
      List<BrowseItem> localFileVersionList = GetDeleteCommands();

      if (localFileVersionList != null)
      {
        fileVersionList.AddRange(localFileVersionList);
      }
    }
    int totalCount = fileVersionList.Count;

    Logger.Info(Messages.LogTotalCountOfFilesForRetention(), totalCount);

    base.EnqueueOperations(args, new List<BackupItem>(fileVersionList));
  }

  protected override List<BrowseItem> GetDeleteCommands(HistoryComparer comparer, RetentionPolicy retentionPolicy)
  {
    // The comparer is cast to AccountContext, so any other comparer type throws
    // InvalidCastException. The builder gets the plan's image kind and plan mutex and is made
    // cancelable before the base collects the items.
    var historyCleaner = new RetentionListBuilder(retentionPolicy, History, (AccountContext)comparer, _backupSystemImagePlan.SystemImageBackupKind, GetPlanMutex());
    historyCleaner.SetCancelable(CancelToken);
    return base.CollectDeleteItems(historyCleaner);
  }

  private void OnTransferStatusChanged(object sender, TransferStatusArgs e)
  {
    // Repeated identical texts are dropped, so the status is saved only when the text changes; the
    // comparison is ordinal-insensitive but case-sensitive.
    if (string.Compare(_lastTransferStatus, e.GetText()) != 0)
    {
      Logger.Info(e.GetText());
      Status().Description = e.GetText();
      Status().Save();
      _lastTransferStatus = e.GetText();
    }
  }

  protected override void CheckFileSizeLimit(BackupItem item)
  {
    // A non-empty import status is attached only to BackupFileWriter items, before the base size
    // check runs.
    string importStatus = base.GetImportStatus(_backupSystemImagePlan);
    if (item is BackupFileWriter && !string.IsNullOrEmpty(importStatus))
    {
      ((BackupFileWriter)item).SetImportStatus(importStatus);
    }
    base.CheckFileSizeLimit(item);
  }

  /// <summary>
  /// Checks run in a fixed order: unavailable paths, then remote error count, then the stored
  /// _error, then the base. If paths are unavailable and _error is also set, only the path error is
  /// returned.
  /// </summary>
  protected override ExecutionStatus ResolveFinalStatus(bool reportError, out BaseError error)
  {
    if (_remoteTargetManager != null && _remoteTargetManager.GetUnavailablePaths().Count > 0)
    {
      if (reportError) Logger.Error(Messages.ErrorTargetPathsNoLongerAvailable());
      error = new PathNotExistsError(ErrorMessageFactory.PathProblemHead(), _remoteTargetManager.GetUnavailablePaths());
      return ExecutionStatus.CompletedWithErrors;
    }

    if (_remoteTargetManager != null && _remoteTargetManager.GetErrorsCount() > 0)
    {
      if (reportError) Logger.Error(Messages.ErrorCriticalErrorWhileBackupOperation());
      error = new GeneralError(ErrorMessageFactory.GeneralProblemHead());
      return ExecutionStatus.CompletedWithErrors;
    }

    if (_error != null)
    {
      if (reportError)
        Logger.Error(_error.Message);
      error = new GeneralError(_error.Message);
      return ExecutionStatus.CompletedWithErrors;
    }

    return base.ResolveFinalStatus(reportError, out error);
  }

  #region IDisposable Members

  /// <summary>
  /// The mutex is released only if TryAcquire took it, since ReleaseMutex throws on a mutex this
  /// thread does not own; it is closed in either case.
  /// </summary>
  public override void Dispose()
  {
    base.Dispose();
    // The service host is reset before the mutex is released and closed.
    BackupServiceHost.GetInstance().Reset();
    if (_singleInstanceMutex != null)
    {
      if (_singleInstanceMutexOwned)
        _singleInstanceMutex.ReleaseMutex();
      _singleInstanceMutex.Dispose();
    }
    if (_remoteTargetManager != null)
    {
      _remoteTargetManager.Dispose();
    }
  }
  #endregion

  internal override void Interrupt(EngineInterruptedReason reason)
  {
    // Monitor.Enter with a ref flag means Exit runs only if the lock was taken. IsInterrupted is
    // checked under that lock, so concurrent calls interrupt and cancel only once.
    bool lockTaken = false;
    object statusLock = StatusLock;
    try
    {
      Monitor.Enter(statusLock, ref lockTaken);
      if (IsInterrupted)
        return;

      base.Interrupt(reason);
      _internalCTS.Cancel();
    }
    finally
    {
      if (lockTaken)
        Monitor.Exit(statusLock);
    }
  }

  protected override bool IsNotificationAllowed
  {
    get
    {
      // Notifications are allowed for this task without any further condition.
      return true;
    }
  }

  protected override void SendCommonFinishedNotification()
  {
    Mbs.BackupNotificationSystemImage notify = new Mbs.BackupNotificationSystemImage();

    FillClientNotification(notify);
    // Only Full and Differential map to a notification type; any other kind throws
    // ArgumentOutOfRangeException before anything is sent.
    switch (_backupSystemImagePlan.SystemImageBackupKind)
    {
      case SystemImageBackupKinds.DifferentialBackup:
        notify.BackupType = Mbs.SystemImageBackupType.Differential;
        break;
      case SystemImageBackupKinds.FullBackup:
        notify.BackupType = Mbs.SystemImageBackupType.Full;
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }

    notify.Compressed = _systemImageBackupData.Compressed;
    notify.Encrypted = _systemImageBackupData.Encrypted;
    notify.CompressedSize = _systemImageBackupData.CompressedSize;
    // Formatted with the current culture, so the date text depends on the machine's locale.
    notify.CreateDateUTC = _systemImageBackupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
    notify.FilesCount = _systemImageBackupData.Files.Count;
    notify.OriginalSize = _systemImageBackupData.OriginalSize;

    // A warning is logged only when sending fails and the notification was meant for the end user.
    if (!BackupNotification2Proxy.BackupSystemImageNotification(notify, CancelToken) && notify.SendNotificationToEndUser)
      Logger.Warn(Messages.BackupNotificationFailed());
  }

  protected override Mbs.BackupObjectTypes GetBackupObjectType()
  {
    return Mbs.BackupObjectTypes.SystemImageFile;
  }

  protected override void SendEmailNotification()
  {
    WebService.BackupNotificationSystemImage notify = new WebService.BackupNotificationSystemImage();

    FillWebNotification(notify);

    // Uses the same kind mapping as the client notification, with the same exception for unknown
    // kinds.
    switch (_backupSystemImagePlan.SystemImageBackupKind)
    {
      case SystemImageBackupKinds.DifferentialBackup:
        notify.BackupType = WebService.SystemImageBackupType.Differential;
        break;
      case SystemImageBackupKinds.FullBackup:
        notify.BackupType = WebService.SystemImageBackupType.Full;
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }

    notify.Compressed = _systemImageBackupData.Compressed;
    notify.Encrypted = _systemImageBackupData.Encrypted;
    notify.CompressedSize = _systemImageBackupData.CompressedSize;
    notify.CreateDateUTC = _systemImageBackupData.CreateDateUTC.ToString(CultureInfo.CurrentCulture);
    notify.FilesCount = _systemImageBackupData.Files.Count;
    notify.OriginalSize = _systemImageBackupData.OriginalSize;

    Notification.BackupSystemImageNotification(notify);
  }

  protected override void SendSmtpNotification()
  {
    BackupReportClient report = BuildReport();
    // Unlike the other two notifications, any kind other than Full is reported here as
    // Differential instead of throwing.
    report.SetBackupSystemImage(_systemImageBackupData.CreateDateUTC.ToString(),
                              _backupSystemImagePlan.SystemImageBackupKind == SystemImageBackupKinds.FullBackup
                                ? WebService.SystemImageBackupType.Full
                                : WebService.SystemImageBackupType.Differential,
                              _systemImageBackupData.OriginalSize, _systemImageBackupData.CompressedSize,
                              _systemImageBackupData.Compressed, _systemImageBackupData.Encrypted,
                              _systemImageBackupData.Files.Count);
  }

  protected override string GetEventLogMessage()
  {
    StringBuilder notificationMessage = new StringBuilder();

    notificationMessage.Append(Messages.EmailBodyApplicationTitle());
    notificationMessage.Append(EngineSettings.ProductName);
    notificationMessage.Append(Environment.NewLine);
    notificationMessage.Append(Messages.EmailBodyVersionTitle());
    // The version comes from the assembly containing this class.
    notificationMessage.Append(Assembly.GetExecutingAssembly().GetName().Version.ToString());
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyProfileNameTitle());
    notificationMessage.Append(Plan().Name);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyBackupTargetPath());
    notificationMessage.Append(Plan().GetActualConnection().BackupPath);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyBucketTitle());
    notificationMessage.Append(Plan().GetActualConnection().Bucket);
    notificationMessage.Append(Environment.NewLine);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyBackupTime());
    notificationMessage.Append(TordaFenLogger.TimeSpanToString(Status().ElapsedTime));
    notificationMessage.Append(Environment.NewLine);

    if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
    {
      notificationMessage.Append(Messages.EmailBodyUserNameTitle());
      notificationMessage.Append(EngineSettings.Instance.NotificationSettings.UserName);
      notificationMessage.Append(Environment.NewLine);
    }
    if (!String.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
    {
      notificationMessage.Append(Messages.EmailBodyEmailTitle());
      notificationMessage.Append(EngineSettings.Instance.NotificationSettings.Email);
      notificationMessage.Append(Environment.NewLine);
    }

    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyFilesUploaded());
    notificationMessage.Append(Status().TotalUploadedFileCount);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyFilesDeleted());
    notificationMessage.Append(Status().TotalDeletedFileCount);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Environment.NewLine);
    notificationMessage.Append(Messages.EmailBodyTotalUploaded());
    // Appends the raw byte count, unlike LogRunSummary, which formats it as a storage size.
    notificationMessage.Append(Status().TotalUploadedFileSize);
    notificationMessage.Append(Environment.NewLine);

    notificationMessage.Append(Messages.EmailBodyResultState());
    notificationMessage.Append(GetBackupStatusText());
    notificationMessage.Append(Environment.NewLine);
    notificationMessage.Append(Environment.NewLine);

    // Pre and post action lines appear only when the action exists, is enabled and was executed.
    // The trailing blank line is added only if either was written.
    if (Plan().Actions != null)
    {
      bool added = false;
      if ((Plan().Actions.Pre != null) && (Plan().Actions.Pre.Enabled) &&
      (Plan().Actions.Pre.Executed))
      {
        notificationMessage.AppendFormat(Messages.EmailBodyPreExecCmd(), Plan().Actions.Pre.CommandLine);
        notificationMessage.Append(Environment.NewLine);
        notificationMessage.AppendFormat(Messages.EmailBodyPreResultState(), Plan().Actions.Pre.Failed ? Messages.EmailBodyResultStateCompletedWithErrors() : Messages.EmailBodyResultStateNoErrors());
        notificationMessage.Append(Environment.NewLine);
        added = true;
      }

      if ((Plan().Actions.Post != null) && (Plan().Actions.Post.Enabled) &&
      (Plan().Actions.Post.Executed))
      {
        notificationMessage.AppendFormat(Messages.EmailBodyPostExecCmd(), Plan().Actions.Post.CommandLine);
        notificationMessage.Append(Environment.NewLine);
        notificationMessage.AppendFormat(Messages.EmailBodyPostResultState(), Plan().Actions.Post.Failed ? Messages.EmailBodyResultStateCompletedWithErrors() : Messages.EmailBodyResultStateNoErrors());
        notificationMessage.Append(Environment.NewLine);
        added = true;
      }

      if (added)
      {
        notificationMessage.Append(Environment.NewLine);
      }
    }
    return notificationMessage.ToString();
  }

  private void OnItemProcessed(object sender, ItemEventArgs e)
  {
    // The processed item must be a BackupFileWriter, or the cast throws InvalidCastException; a
    // null version is ignored by RegisterFileVersion.
    RegisterFileVersion(((BackupFileWriter)e.GetItem()).GetFileVersion());
  }

  private void OnFileUploaded(object sender, EventArgs<FileVersionRecord> e)
  {
    // Uploaded records are converted and pass through the same filters as processed items.
    RegisterFileVersion(e.Params.ToFileVersion());
  }
}
