/*
 * Drives OracleBackupEngine with options taken from the plan, while a cloud upload queue and
 * backup session are set up around the run. Engine progress arrives through UploadProgress and is
 * copied into Status() fields. Uploaded items pass through OnItemUploaded for the file size limit
 * check. The database connection is resolved from the plan and cached on first use through
 * OracleConnection.
 */
using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Oracle;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService;

/// <summary>
/// Runs an Oracle engine backup inside the cloud backup pipeline, then records history, applies
/// server-side retention and uploads plan settings. Status() is the shared progress record that
/// every step writes to.
/// </summary>
class OracleDatabaseBackup : CloudBackupEngine, IOracleBackupJob, IBackupTarget {
    protected BackupSession search;
    protected BackupFileSettings fileSettings;
    protected string statusText = string.Empty;
    protected int retryCount;
    /// <summary>
    /// Filled on the first read of OracleConnection and reused after that.
    /// </summary>
    OracleDatabaseConnection _oracleconnection;

    #region properties

    /// <summary>
    /// Must be set before RunBackupWork. It goes into both the engine options and the history
    /// record.
    /// </summary>
    public OracleBackupType BackupType {
        get;
        set;
    }

    /// <summary>
    /// Reading this resolves and caches the connection.
    /// </summary>
    public string DisplayName {
        get { return OracleConnection.DatabaseName; }
    }

    public string Title {
        get { return OraclePlan.ServerVerion; }
    }

    /// <summary>
    /// Resolves again on every call. The cast throws if the plan's connection is not an Oracle one.
    /// </summary>
    public OracleDatabaseConnection GetOracleConnection() {
        return (OracleDatabaseConnection)Plan().GetActualConnection();
    }

    public OracleDatabaseConnection OracleConnection {
        get {
            if (_oracleconnection == null) {
                _oracleconnection = GetOracleConnection();
            }

            return _oracleconnection;
        }
    }

    #endregion

    public OracleDatabaseBackup(OracleDatabaseBackupPlan plan)
        : base(plan) {
        // The Run status is saved as soon as the job is built, before any work starts.
        Status().Save(ExecutionStatus.Run);
    }

    public OracleDatabaseBackupPlan OraclePlan
    {
        get { return (OracleDatabaseBackupPlan)base.Plan(); }
    }

    /// <summary>
    /// Saves on every notification, unlike UploadProgress, which only sets fields.
    /// </summary>
    protected void OnProgress(object sender, FileNotification e) {
        Status().Progress = e.Progress;
        Status().Save();
    }

    protected override bool IsNotificationAllowed {
        get { return true; }
    }

    /// <summary>
    /// The e-mail and SMTP paths build the same notification object from this job. The SMTP path
    /// also builds a report client to send it.
    /// </summary>
    protected override void SendEmailNotification() {
        BackupNotificationOracleServer notification = OracleNotificationHelper.BuildBackupNotification(this);
        Notification.BackupORANotification(notification);
    }

    protected override void SendSmtpNotification() {
        BackupNotificationOracleServer notification = OracleNotificationHelper.BuildBackupNotification(this);
        BackupReportClient report = BuildReport();
        report.SendBackupORAComplete(notification);
    }

    protected override string GetEventLogMessage() {
        return OracleNotificationHelper.BuildReportText(this);
    }

    /// <summary>
    /// Order matters: options must be set on PlanConnection and the upload session created before the
    /// search and uploader are built on them. An interruption is checked before the engine starts
    /// and again before the settings upload.
    /// </summary>
    protected override void RunBackupWork() {
        PrepareBackup();
        ThrowIfInterrupted();

        // Differential upload is forced on and VSS is turned off for it, whatever the defaults
        // were.
        fileSettings = CreateBackupOptions();
        fileSettings.IsSimple = false;
        fileSettings.UseVSSForDifferentialUpload = false;
        fileSettings.UseDifferentialUpload = true;

        PlanConnection.SetBackupOptions(true, fileSettings);

        UploadManager = new UploadQueue(Plan().ID, History, Status());
        UploadManager.AddMessageFile(false);

        search = CreateSearch(fileSettings, false, null);

        Status().Description = String.Empty;

        Status().Save(ExecutionStatus.Compress);

        // The engine and the session share CancelToken, so one cancellation stops both.
        var engine = new BackupEngine(fileSettings, Transfer, Plan().ID, CancelToken);
        FileSearch = new BackupSession(fileSettings, Transfer, engine, Plan().ID, base.IsGfsJobSelected, CancelToken,
                                       Status(), null);

        FileSearch.UploadFileProgress += OnItemUploaded;
        OracleBackupEngine service = new OracleBackupEngine();
        var connection = (OracleDatabaseConnection)Plan().GetActualConnection();
        var settings = connection.DatabaseSettings;
        var backupOptions = new OracleBackupOptions();
        backupOptions.Tag = OraclePlan.BackupTag;
        backupOptions.UseCompression = OraclePlan.UseCompression;
        backupOptions.CompressionAlgorithmName = OraclePlan.CompressionAlgorithmName;
        backupOptions.UseEncryption = OraclePlan.UseEncryption;
        backupOptions.EncryptionPassword = OraclePlan.EncryptionPassword;
        backupOptions.EncryptionAlgorithm = OraclePlan.OracleEncryptionAlgorithm;
        backupOptions.OracleBackupType = BackupType;
        // The archive log type and device are fixed here and not read from the plan.
        backupOptions.OracleArchiveType = OracleTypeArchiveLog.AllLogs;
        backupOptions.DeviceType = OracleDeviceType.DefaultDevice;

        var context = new OperationContext();
        context.PollingInterval = 5000;
        // The engine calls UploadProgress with its progress, which updates Status().
        context.UploadFileProgress = UploadProgress;

        try {
            // Captured in UTC before the engine starts, for the history record's start time.
            var backupStart = DateTime.UtcNow;
            var backupResult = service.StartBackup(settings, backupOptions, context, CancelToken);

            // History and a success report are written for both Complete and CompleteWithErrors.
            // Any other status writes neither and fails the run through the catch below.
            if (backupResult.GetStatus() == OracleProcessStatus.Complete
                || backupResult.GetStatus() == OracleProcessStatus.CompleteWithErrors) {
                new BackupHistoryRecorder(History).SaveBackupHistory(
                    settings.GetHost(), DisplayName, OracleConnection.DatabaseID,
                    OraclePlan.BackupTag, BackupType,
                    backupStart, DateTime.UtcNow, Status().BytesSent,
                    OraclePlan.UseCompression, OraclePlan.UseEncryption);
                // The report uses local time, while the history record uses UTC.
                ErrorReporter.AddLog(new OperationReport(reportSettings: PlanConnection, errorText: string.Empty,
                    operationType: TorbeRo.Backup.Engine.Utils.Report.OperationTypes.Backup, file: DisplayName, dataSize: Status().BytesSent, planID: OraclePlan.ID, eventTime: DateTime.Now,
                    durationInSeconds: (int)Status().ElapsedTime.TotalSeconds));
            }
            else {
                throw new InvalidOperationException(LocalizedStrings.Messages.BackupFailed() + " " + backupResult.GetStatus());
            }

            // Retention runs after either of those statuses, and then trims the local history
            // database as well.
            if (OraclePlan.UseServerRetentionPolicy) {
                var deleteProcess = new DeleteObsoleteProcess();
                service.StartDeleteObsolete(settings, deleteProcess, CancelToken);
                var provider = new HistoryDatabaseUtil(connection, null);
                provider.DeleteOldestHistory(null, null, false);
            }
        }
        catch (Exception ex) {
            // This also catches failures in retention. If retention fails after a successful
            // backup, both a success report and a failure report are logged for the run.
            ErrorReporter.AddLog(new OperationReport(reportSettings: PlanConnection, errorText: ex.Message,
                operationType: TorbeRo.Backup.Engine.Utils.Report.OperationTypes.Backup, file: this.DisplayName, dataSize: Status().BytesSent, planID: this.OraclePlan.ID, eventTime: DateTime.Now,
                durationInSeconds: (int)Status().ElapsedTime.TotalSeconds));
            throw;
        }

        Status().Description = String.Empty;
        ThrowIfInterrupted();

        // When settings are not saved to the cloud, the upload queue is not completed here.
        if (ShouldSavePlanInCloud()) {
            UploadManager.BeginSettingsUpload();
            ((BackupRunner2)this).SaveSettingsFiles(FileSearch);
            // An interruption here leaves the settings upload unfinished and Complete uncalled.
            ThrowIfInterrupted();
            UploadManager.EndSettingsUpload();
            UploadManager.Complete();
        }
    }

    void OnItemUploaded(object sender, TorbeRo.Backup.Engine.Utils.EventArgs<BackupItem> e) {
        CheckFileSizeLimit(e.Params);
    }

    /// <summary>
    /// A null progress is ignored. The fields are set without Save, so they are persisted on the
    /// next save elsewhere. BytesSent and DataSize both take the processed size.
    /// </summary>
    void UploadProgress(ProgressInfo progress) {
        if (progress != null) {
            Status().Progress = (int)progress.GetProcessedPercent();
            Status().BytesSent = progress.GetProcessedSize();
            Status().DataSize = progress.GetProcessedSize();
            Status().UploadedFileSize = progress.GetUploadLength();
            Status().UploadedFileCount = progress.GetUploadedCount();
            Status().FileCount = progress.GetFilesCount();
        }
    }
}
