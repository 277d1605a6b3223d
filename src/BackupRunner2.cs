/*
 * Runs one backup plan from start to finish through an abstract base whose subclasses supply the
 * actual work in RunBackupWork. Run first checks the license and account, connects shares and
 * initializes the connection and its progress hooks. It then sends the start notification,
 * validates signatures and prepares the environment, before it runs the pre-action, the backup
 * work and the post-action and resolves, saves and reports the final status. Protected fields such
 * as PlanConnection, History, Transfer, the space counters and InterruptedReason carry state
 * between these steps. Other threads change that state through Interrupt, OnPlanFlagChanged and
 * the transfer event handlers, while a one-second timer keeps saving the PlanStatus until Run
 * ends. Pausing uses a manual-reset event that worker threads wait on, and Dispose releases
 * shares, the save-in-cloud mutex and the progress handler after the run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.PlanHistory.SqliteDatabaseAccessor;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Base;
using TorbeRo.Base.Exceptions;
using TorbeRo.Base.Schedule;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Options;
using TorbeRo.Client.SG.MBS;
using Microsoft.Win32;
using CBackupStatuses = TorbeRo.Backup.Engine.WebService.BackupStatuses;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;
using CActionCommandInfo = TorbeRo.Backup.Engine.WebService.ActionCommandInfo;
using CActionCommandResult = TorbeRo.Backup.Engine.WebService.ActionCommandResult;
using CCostEstimatesInfo = TorbeRo.Backup.Engine.WebService.CostEstimatesInfo;
using CBackupPlanTypes = TorbeRo.Backup.Engine.WebService.PlanTypes;
using CBackupNotificationBase = TorbeRo.Backup.Engine.WebService.BackupNotificationBase;
using Notification2 = TorbeRo.Backup.Engine.WebService.Notification2;
using WebServiceFactory = TorbeRo.Backup.Engine.WebService.WebServiceFactory;
using EndUserException = TorbeRo.Backup.Engine.WebService.EndUserException;

/// <summary>
/// Subclasses supply the plan type, IsEnabled, HasDeduplication and RunBackupWork, and may override
/// the virtual hooks for notifications, final status, error creation and run completion. SessionId,
/// StartTime and the cancel token are each set once, when the instance is created.
/// </summary>
internal abstract class BackupRunner2 : IDisposable, IBackupTarget
{
    public abstract PlanTypes GetPlanType { get; }
    
    public BasePlan Plan()
    {
        return this.CurrentPlan;
    }
    
    public abstract bool IsEnabled { get; }

    protected abstract bool HasDeduplication { get; }

    protected abstract void RunBackupWork();
    
    public PlanStatus Status()
    {
        // Pausing is recorded lazily: when the paused flag is set but the saved mode is not Paused
        // yet, reading the status saves Paused first, so callers that read the status while paused
        // see that mode.
        if (this.IsPaused() && this.status.Mode != ExecutionStatus.Paused)
        {
            this.status.Save(ExecutionStatus.Paused);
        }
        return this.status;
    }
    
    /// <summary>
    /// The status timer is created only once, on the first status set, and saves every second until
    /// Run disposes it.
    /// </summary>
    public void SetStatus(PlanStatus planStatus)
    {
        this.status = planStatus;
        if (this.statusTimer == null)
        {
            this.statusTimer = new Timer(new TimerCallback(this.OnStatusTimer), null, 1000, 1000);
        }
    }
    
    public BaseConnection Connection()
    {
        return this.PlanConnection;
    }

    protected BackupRunner2(BasePlan plan)
    {
        // The notification clock starts at construction time, so IsInstantNotificationDue measures
        // from here until the first SendFinalNotifications resets it. The run context starts as
        // empty StartOptions and the plan's connection is resolved at once; it may be null, in
        // which case EnsureConnection tries again during InitializeRun.
        this.SetLastNotificationTime(DateTime.Now);
        this.SetRunContext(new StartOptions());
        this.CurrentPlan = plan;
        this.PlanConnection = plan.GetActualConnection();
        if (this.PlanConnection != null)
        {
            // The error reporter is bound to the connection only when one exists; InitializeRun
            // binds it again after EnsureConnection has filled PlanConnection.
            ErrorReporter.A(this.PlanConnection);
        }
        EngineSettings.Instance.SslCertificateSubscribe();
        // Fatal events raised anywhere in the process reach OnFatalEvent and interrupt this run.
        FatalEventSource.GetInstance().AddHandler(new EventHandler<FatalEventArgs>(this.OnFatalEvent));
        EngineSettings.Instance.Proxer.ApplyProxy();
        // Only one of Notification and Limits is set here. When EnvironmentInfo.ad() is false the
        // notification proxy is fetched and the constructor returns, leaving Limits null.
        // Otherwise Limits starts as an empty StorageLimits, which CheckLicenseAndAccount may
        // replace, and Notification stays null.
        if (!EnvironmentInfo.ad())
        {
            this.Notification = WebServiceFactory.GetNotification();
            return;
        }
        this.Limits = new StorageLimits();
    }

    /// <summary>
    /// SetFatalError records the exception and interrupts with FatalError, so ResolveFinalStatus
    /// later reports Error with the message built from Resources.errorOccurred.
    /// </summary>
    private void OnFatalEvent(object sender, FatalEventArgs args)
    {
        Logger.Error(LocalizedStrings.Messages.C());
        this.SetFatalError(new Exception(LocalizedStrings.Messages.c()));
    }

    private string GetMutexName()
    {
        // The plan ID is appended to a fixed prefix, so each plan gets its own named mutex through
        // GetPlanMutex.
        return string.Concat(LocalizedStrings.Messages.D(), this.Plan().ID);
    }
    
    /// <summary>
    /// Clearing the event makes every thread that reaches WaitIfPaused block until
    /// ResumeWorkers sets it again.
    /// </summary>
    public void PauseWorkers()
    {
        this.pauseEvent.Reset();
    }
    
    public void ResumeWorkers()
    {
        this.pauseEvent.Set();
    }
    
    public void WaitIfPaused(string message)
    {
        // Returns at once while the event is set and blocks the calling thread while PauseWorkers
        // has cleared it; OnPauseCheckpoint calls this from the transfer.
        this.pauseEvent.WaitOne();
    }
    
    public Mutex GetPlanMutex()
    {
        // The mutex comes from MutexHelper under the per-plan name; what the caller does with it
        // is up to the caller.
        return MutexHelper.a(this.GetMutexName());
    }
    
    public void SetPlanFlag()
    {
        SetPlanFlag(this.Plan());
    }
    
    /// <summary>
    /// Registers a flag for the plan ID with BandwidthMonitor; any failure is logged at info level
    /// only, so the run goes on without the flag.
    /// </summary>
    public static void SetPlanFlag(BasePlan plan)
    {
        try
        {
            var planFlag = new PlanFlag(plan.ID);
            BandwidthMonitor.A(planFlag);
        }
        catch (Exception ex)
        {
            Logger.Info(LocalizedStrings.Messages.d(), ex);
        }
    }
    
    public void AddPausedHandler(EventHandler handler)
    {
        // Lock-free add: the current delegate is read, a combined delegate is built and published
        // with CompareExchange only if the field still holds the value read. If another thread
        // changed the field in between, CompareExchange returns the newer value and the loop
        // retries with it, so concurrent adds and removes do not overwrite each other.
        EventHandler current = this.pausedHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.pausedHandlers, combined, previous);
        }
        while (current != previous);
    }

    public void RemovePausedHandler(EventHandler handler)
    {
        // Same compare-and-swap retry as the add, using Delegate.Remove. Removing a handler that
        // is not in the list leaves the delegate unchanged, so the exchange succeeds on the first
        // pass and the loop ends.
        EventHandler current = this.pausedHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.pausedHandlers, remaining, previous);
        }
        while (current != previous);
    }

    public void AddResumedHandler(EventHandler handler)
    {
        // Resumed handlers use the same retry loop; OnPlanFlagChanged invokes them after
        // ResumeWorkers on a resume.
        EventHandler current = this.resumedHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.resumedHandlers, combined, previous);
        }
        while (current != previous);
    }

    public void RemoveResumedHandler(EventHandler handler)
    {
        EventHandler current = this.resumedHandlers;
        EventHandler previous;
        do
        {
            previous = current;
            var remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.resumedHandlers, remaining, previous);
        }
        while (current != previous);
    }
    
    public bool IsPaused()
    {
        // The paused flag is changed only through SetPaused from OnPlanFlagChanged; Status() uses
        // it to save the Paused mode.
        return this.isPaused;
    }
    
    private void SetPaused(bool value)
    {
        this.isPaused = value;
    }
    
    protected internal DateTime GetLastNotificationTime()
    {
        // Read by IsInstantNotificationDue and reset in the finally block of
        // SendFinalNotifications.
        return this.lastNotificationTime;
    }
    
    protected void SetLastNotificationTime(DateTime value)
    {
        this.lastNotificationTime = value;
    }
    
    public bool IsStartDeferred()
    {
        return this.startDeferred;
    }
    
    public void SetStartDeferred(bool value)
    {
        this.startDeferred = value;
    }
    
    public StartOptions GetRunContext()
    {
        return this.runContext;
    }
    
    public void SetRunContext(StartOptions value)
    {
        this.runContext = value;
    }
    
    internal bool IsLicenseBypassedState()
    {
        // When set, CheckLicenseAndAccount returns true before any license call and PrepareBackup
        // skips the license space caps.
        return this.licenseBypassed;
    }
    
    internal void SetLicenseBypassed(bool value)
    {
        this.licenseBypassed = value;
    }
    
    protected virtual bool CheckLicenseAndAccount()
    {
        // Returns true when the run may go on and false when it must stop without an exception;
        // hard failures throw into Run's catch. Consistency-check plans under ErrorPolicy.k() and
        // bypassed runs return before any network call. When ErrorPolicy.b() holds and no MBS
        // password is stored, a token is fetched and written into the MBS user, password and
        // display name settings before the license call below reads them.
        if (ErrorPolicy.k() && this.Plan() is ConsistencyCheckPlan)
        {
            return true;
        }
        if (this.IsLicenseBypassedState())
        {
            return true;
        }
        if (ErrorPolicy.b() && EngineSettings.Instance.MBSPassword == string.Empty)
        {
            var adBridgeLessHelper = new ADBridgeLessHelper();
            ADLessResponse token = adBridgeLessHelper.GetToken();
            EngineSettings.Instance.MBSUser = token.SID;
            EngineSettings.Instance.MBSPassword = token.Token;
            EngineSettings.Instance.MBSUserDisplayName = token.UserName;
        }

        // When EnvironmentInfo.ad() is true, the license is checked through ErrorPolicy.a with the
        // MBS credentials and the account's storage limits are refreshed; otherwise the else
        // branch runs a local license check. A missing MBS connection throws at once.
        if (EnvironmentInfo.ad())
        {
            CheckLicenseResponse checkLicenseResponse = null;
            if (!EngineSettings.Instance.IsMBSConnectionDefined)
            {
                throw new Exception(LocalizedStrings.Messages.E());
            }
            try
            {
                // With Windows authentication set to 1, a user name that starts with the prefix
                // from Messages.e() has its first four characters cut off, and the rest is checked
                // by yG.A, which gives a bool?. Null throws, false throws, and true passes. If
                // yG.A itself throws, the check counts as passed after a warning is logged. A user
                // name without the prefix only logs a warning.
                if (EngineSettings.Instance.MBSWindowsAuthentication == 1)
                {
                    if (EngineSettings.Instance.MBSUser.StartsWith(LocalizedStrings.Messages.e()))
                    {
                        string str = EngineSettings.Instance.MBSUser.Substring(4);
                        bool? nullable;
                        try
                        {
                            nullable = yG.A(str);
                        }
                        catch (Exception ex)
                        {
                            var str2 = (string)null;
                            try
                            {
                                str2 = yG.a();
                                Logger.Warn(string.Format(LocalizedStrings.Messages.F(), str2, str), ex);
                            }
                            catch (Exception ex2)
                            {
                                Logger.Warn(string.Format(LocalizedStrings.Messages.f(), ex2.Message, str), ex);
                            }
                            nullable = new bool?(true);
                        }
                        if (!nullable.HasValue)
                        {
                            throw new Exception(string.Format(LocalizedStrings.Messages.G(), str, yG.a()));
                        }
                        bool? nullable2 = nullable;

                        // Null was rejected just above, so this condition is true only for false:
                        // true yields false, false is not null and yields true. A false result
                        // therefore throws.
                        if (nullable2 == true ? false : nullable2 != null)
                        {
                            throw new Exception(string.Format(LocalizedStrings.Messages.g(), str));
                        }
                    }
                    else
                    {
                        Logger.Warn(LocalizedStrings.Messages.H(), EngineSettings.Instance.MBSUser);
                    }
                }
                // An empty password is only logged; the license call below still runs with it.
                if (string.IsNullOrEmpty(EngineSettings.Instance.MBSPassword))
                {
                    Logger.Error(LocalizedStrings.Messages.h());
                }
                checkLicenseResponse = ErrorPolicy.a(EngineSettings.Instance.MBSUser, EngineSettings.Instance.MBSPassword);
                if (checkLicenseResponse == null)
                {
                    throw new Exception(LocalizedStrings.Messages.I());
                }
            }
            catch (EndUserException ex3)
            {
                // An EndUserException with code 3004 or 3005 is swallowed only when the plan can
                // run without a license; checkLicenseResponse then stays null, so the update check
                // at the end is skipped. Any other code, or a plan that needs a license, rethrows.
                if (ex3.Code != 3004 && ex3.Code != 3005 || !this.Plan().IsPlanCanBeRunnedWithoutLicense)
                {
                    throw;
                }
            }
            catch (Exception ex4)
            {
                // Any other failure clears the status description and propagates to Run's catch,
                // which records it as the run's error.
                Logger.Error(LocalizedStrings.Messages.i(), ex4);
                this.Status().Description = string.Empty;
                throw;
            }
            this.Status().Description = string.Empty;
            // Account limits are refreshed when the plan has no connection, or when either its
            // main or hybrid connection is an MBS connection.
            if (BaseConnection.IsMBSConnection(this.PlanConnection) || this.PlanConnection == null || BaseConnection.IsMBSConnection(this.Plan().GetActualHybridConnection()))
            {
                UpdateAccountResult updateAccountResult = MBSWebHelper.UpdateAccount(null, null, null, true);
                BaseConnection baseConnection = this.PlanConnection;
                // When the account update changed settings, they are saved and the connection is
                // resolved from the plan again, so the limit lookup below uses the connection the
                // plan now points to. A plan left without a connection ends the run with false.
                if (updateAccountResult.NeedToSaveSettings)
                {
                    EngineSettings.Save(false);
                    baseConnection = this.Plan().GetActualConnection();
                    if (baseConnection == null)
                    {
                        Logger.Warn(LocalizedStrings.Messages.J());
                        return false;
                    }
                }
                // Limits are replaced only when the returned dictionary has an entry for the
                // connection ID; otherwise the value from the constructor remains. The hybrid
                // limits follow the same rule and stay null when no entry exists.
                if (baseConnection != null && updateAccountResult.StorageLimits.ContainsKey(baseConnection.ID))
                {
                    this.Limits = updateAccountResult.StorageLimits[baseConnection.ID];
                }
                if (this.Plan().GetActualHybridConnection() != null && updateAccountResult.StorageLimits.ContainsKey(this.Plan().GetActualHybridConnection().ID))
                {
                    this.HybridLimits = updateAccountResult.StorageLimits[this.Plan().GetActualHybridConnection().ID];
                }
            }
            // When the license response asks for an update, auto update is not disabled,
            // EnvironmentInfo.g() holds and Tf.A returns true for the build URL, the run ends with
            // false after logging final statistics, and the plan is not run.
            if (checkLicenseResponse != null && !EngineSettings.Instance.DisableAutoUpdate && checkLicenseResponse.NeedToUpdate && EnvironmentInfo.g() && Tf.A(checkLicenseResponse.BuildUrl, this.Status()))
            {
                this.LogFinalStatistics();
                return false;
            }
        }
        else
        {
            var text = String.Empty;
            var isTrial = false;
            // The local license is asked whether this run is authorized. An unauthorized run stops
            // with a LicenseError, whose text falls back to a localized message when empty and
            // whose Expired flag comes from the trial flag, and saves Error. A plan that may run
            // without a license skips this stop and returns true straight after.
            if (!rl.A().IsAuthorizedToRun(false, out text, out isTrial) && !this.Plan().IsPlanCanBeRunnedWithoutLicense)
            {
                Logger.Error(text);
                var generalError = new LicenseError(string.IsNullOrEmpty(text)
                                                        ? LocalizedStrings.Messages.j()
                                                        : text) {Expired = isTrial};
                this.Status().Error = generalError;
                this.Status().Save(ExecutionStatus.Error);
                return false;
            }
            if (this.Plan().IsPlanCanBeRunnedWithoutLicense)
            {
                return true;
            }
            // A further check on EnvironmentInfo and PlatformInfo flags can still stop a licensed
            // run, saving a GeneralError status and returning false.
            if (!EnvironmentInfo.v() && !EnvironmentInfo.aE() && PlatformInfo.C() && !PlatformInfo.e())
            {
                Logger.Error(LocalizedStrings.Messages.K());
                var generalError2 = new GeneralError(ErrorMessageFactory.a());
                this.Status().Error = generalError2;
                this.Status().Save(ExecutionStatus.Error);
                return false;
            }
        }
        return true;
    }
    
    private void PrepareEnvironment()
    {
        // Prepares process-wide state before the pre-action. A change of process priority is
        // attempted only when the setting is not Normal, and failure is only logged. The error
        // history is then opened, sleep prevention is started when enabled and kept in
        // SleepPreventer until Dispose, the memory manager limits and network shares are applied,
        // and failed files from dedup stores are replayed into the error report.
        try
        {
            if (EngineSettings.Instance.Priority != ProcessPriorityClass.Normal)
            {
                Process.GetCurrentProcess().PriorityClass = EngineSettings.Instance.Priority;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.k(), ex);
        }
        ErrorReporter.OpenHistory();
        if (EngineSettings.Instance.PreventSleepMode)
        {
            try
            {
                this.SleepPreventer = SleepPrevention.Start();
            }
            catch (Exception ex2)
            {
                Logger.Error(LocalizedStrings.Messages.L(), ex2);
            }
        }
        var maxMemoryUsage = EngineSettings.Instance.MemoryManagerMaxMemoryUsage;
        var maxDiskUsage = EngineSettings.Instance.MemoryManagerMaxDiskUsage;
        var memoryManagerTemporaryFolder = EngineSettings.Instance.MemoryManagerTemporaryFolder;
        // Memory and disk limits plus the temporary folder for the memory manager come from the
        // engine settings; LogFinalStatistics calls ExecutionCleanup.A().D() at the end of the
        // run.
        ExecutionCleanup.A().A(maxMemoryUsage, maxDiskUsage, memoryManagerTemporaryFolder);
        NetworkShares.SetShares(EngineSettings.Instance.GetAllSortedNetworkShares());
        if (this.PlanConnection != null)
        {
            this.PlanConnection.SetChunkSize(-1L);
            // With EnvironmentInfo.T() true, a dedup connection is found in one of two ways. When
            // EnvironmentInfo.ad() holds, a new DedupConnection is built from the plan
            // connection's DedupSettings; otherwise the plan connection is used when it already is
            // a DedupConnection. A null result skips the failed-file replay.
            if (EnvironmentInfo.T())
            {
                DedupConnection dedupConnection = null;
                if (EnvironmentInfo.ad())
                {
                    var dedupSettings = this.PlanConnection.GetSettings() as DedupSettings;
                    if (dedupSettings != null)
                    {
                        dedupConnection = new DedupConnection();
                        dedupConnection.SetSettings(dedupSettings);
                    }
                }
                else
                {
                    dedupConnection = this.PlanConnection as DedupConnection;
                }
                // Pages through the failed files the dedup store reports. After each page,
                // nextId becomes one past the largest id seen. The loop ends when a page
                // adds nothing, which leaves startId equal to nextId. An empty first page
                // therefore ends the loop at once.
                if (dedupConnection != null && dedupConnection.DedupVersion >= new Version(2, 0, 0))
                {
                    // prepared makes PrepareBackup run at most once, and only when a failed file
                    // exists, so History can be set up before History.A records each file. nextId
                    // starts at -1, and the first request passes that as startId.
                    bool prepared = false;
                    long nextId = -1L;
                    int failedFilesCountInAttempt = 0;
                    long startId;
                    do
                    {
                        startId = nextId;
                        var list = dedupConnection.GetFailedFailes(startId);
                        foreach (var failedFile in list)
                        {
                            failedFilesCountInAttempt++;
                            // Taking the maximum keeps nextId one past the largest id seen so far
                            // even when a page is not sorted; for ids 7, 3 and 9 it ends at 10.
                            nextId = Math.Max(failedFile.A(), nextId) + 1L;
                            ErrorReporter.Add(new OperationReport(dedupConnection, failedFile.C(), OperationTypes.DedupStatistics,
                                              failedFile.a(), failedFile.b(), this.Plan().ID, failedFile.B(), 0));
                            if (!prepared)
                            {
                                this.PrepareBackup();
                                prepared = true;
                            }
                            if (this.History != null)
                            {
                                this.History.A(failedFile.a(), failedFile.B());
                            }
                        }
                        if (failedFilesCountInAttempt > 0)
                        {
                            // The range from startId to nextId is reported back to the dedup store
                            // once any failed file has been seen.
                            dedupConnection.NotifyErrorsReported(startId, nextId);
                        }
                    }
                    while (startId != nextId);
                }
            }
        }
    }
    
    protected internal DataDeletingInfo NotifyPlanStarted()
    {
        // Only valid when EnvironmentInfo.ad() or ErrorPolicy.b() holds; otherwise it throws
        // NotSupportedException. PlanConnection must not be null. PrefixName and UserEmailValue
        // are set here and later copied into the finish notification by FillClientNotification,
        // which otherwise sends the empty defaults. The returned DataDeletingInfo may be null.
        if (!EnvironmentInfo.ad() && !ErrorPolicy.b())
        {
            throw new NotSupportedException();
        }
        this.PrefixName = this.PlanConnection.BackupPath;
        // Under ErrorPolicy.b() the email comes from the license data; otherwise the MBS user name
        // is sent in its place.
        this.UserEmailValue = ErrorPolicy.b() ? LicenseData.Instance.UserEmail : EngineSettings.Instance.MBSUser;
        var backupPlanStartedBase = new BackupPlanStartedBase();
        backupPlanStartedBase.AccountID = MBSWebHelper.GetAccountIDForNotification(this.PlanConnection);
        backupPlanStartedBase.BucketName = MBSWebHelper.GetBucketForNotification(this.PlanConnection);
        backupPlanStartedBase.BuildNumber = EngineSettings.GetProductVersion();
        backupPlanStartedBase.ComputerName = Environment.MachineName;
        backupPlanStartedBase.HID = aaN<rl>.F();
        backupPlanStartedBase.NextRunDateUTC = this.GetNextRunDate();
        backupPlanStartedBase.OwnerID = EngineSettings.SGOwnerID;
        backupPlanStartedBase.PlanID = this.Plan().ID;
        backupPlanStartedBase.PlanName = this.Plan().Name;
        backupPlanStartedBase.PrefixName = this.PrefixName;
        backupPlanStartedBase.ProductID = new Guid(EngineSettings.ProductID);
        backupPlanStartedBase.SessionID = this.SessionId;
        backupPlanStartedBase.StartDateUTC = this.StartTime;
        backupPlanStartedBase.StorageProvider = GetClientProviderType(this.PlanConnection);
        backupPlanStartedBase.UserEmail = this.UserEmailValue;
        backupPlanStartedBase.IsRealTime = this.IsRealTime();
        return BackupNotification2Proxy.CommonPlanStrated(backupPlanStartedBase, this.CancelToken);
    }
    
    protected virtual DateTime GetNextRunDate()
    {
        // The next run time goes out in UTC in both the start and the finish notifications;
        // subclasses may override it.
        return this.Plan().GetNextRunTime().ToUniversalTime();
    }
    
    protected virtual bool IsRealTime()
    {
        // Base runs are not real-time, so Run updates total counters; subclasses that return true
        // skip that step and report it in the start notification.
        return false;
    }
    
    protected virtual void OnBeforeRun()
    {
    }
    
    protected virtual void ReportUsage()
    {
        // History must already exist, which PrepareBackup ensures for connections that are not
        // restore-only.
        long statisticsUploadedBytes = this.History.A(true);
        MBSWebHelper.ReportUsage(this.Connection(), statisticsUploadedBytes, this.CancelToken);
    }
    
    protected virtual void LogConnectionInfo()
    {
        // SG connections log their folder path and the MBS user as well; other connections log
        // only the bucket and backup path. The run context line adds a formatted suffix only when
        // the context's second value is not empty.
        if (this.PlanConnection is SGConnection)
        {
            Logger.Info(LocalizedStrings.Messages.l(), this.PlanConnection.Bucket, (this.PlanConnection as SGConnection).SGFolderPath, this.PlanConnection.BackupPath);
            Logger.Info(LocalizedStrings.Messages.M(), EngineSettings.Instance.MBSUser);
        }
        else
        {
            Logger.Info(LocalizedStrings.Messages.m(), this.PlanConnection.Bucket, this.PlanConnection.BackupPath);
        }
        Logger.Info(LocalizedStrings.Messages.N(), this.GetRunContext().A(), string.IsNullOrEmpty(this.GetRunContext().a()) ? string.Empty : string.Format(LocalizedStrings.Messages.n(), this.GetRunContext().a()));
        Logger.Info(LocalizedStrings.Messages.O(), this.Plan().UseEncryption);
    }
    
    protected virtual void LogRunSummary()
    {
        // Logs the final mode, elapsed time and file version; a failure here is only logged so it
        // cannot change the run's result.
        try
        {
            Logger.Info(LocalizedStrings.Messages.o(), new object[]
                {
                    this.Status().Mode.ToString(),
                    this.Status().ElapsedTime.ToString(),
                    FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion
                });
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.P(), ex);
        }
    }
    
    private void RunPreAction()
    {
        // The pre-action is skipped when EnvironmentInfo.r() is false, the run is already
        // interrupted, the schedule is real-time, or no enabled pre-action exists.
        if (!EnvironmentInfo.r() || this.InterruptedReason != EngineInterruptedReason.None || this.Plan().Schedule.RecurType == RecurType.RealTime || this.Plan().Actions == null || this.Plan().Actions.Pre == null || !this.Plan().Actions.Pre.Enabled)
        {
            return;
        }
        this.Status().Save(ExecutionStatus.PreAction);
        Stopwatch stopwatch = Stopwatch.StartNew();
        this.Plan().Actions.Pre.Run();
        // An interruption while the action ran returns without writing a report.
        if (this.InterruptedReason != EngineInterruptedReason.None)
        {
            return;
        }
        var errorMessage = this.Plan().Actions.Pre.Failed ? this.Plan().Actions.Pre.ErrorMessage : null;
        // The report carries the full command line and the elapsed whole seconds, and it carries
        // the error message only when the action failed.
        var report = new OperationReport(this.Plan().GetActualConnection(), errorMessage, OperationTypes.BackupPreAction,
                                 this.Plan().Actions.Pre.FullCommandLine, 0L, this.Plan().ID, DateTime.Now, (int)stopwatch.Elapsed.TotalSeconds);
        ErrorReporter.Add(report);
        // A failure with TerminateOnFailure sets PreActionFailed, which makes Run skip
        // RunBackupWork and ResolveFinalStatus report Error. A failure without it goes on and
        // later resolves to Warning.
        if (this.Plan().Actions.Pre.Failed && this.Plan().Actions.Pre.TerminateOnFailure)
        {
            this.InterruptedReason = EngineInterruptedReason.PreActionFailed;
        }
    }
    
    protected BackupStatuses GetClientBackupStatus()
    {
        // Mapping: Error gives Failed, Warning gives Warning, and the three interrupted modes give
        // Interrupted. Every other mode, including running or paused modes, gives Success.
        var result = BackupStatuses.Success;
        if (this.Status().Mode == ExecutionStatus.Error)
        {
            result = BackupStatuses.Failed;
        }
        else if (this.Status().Mode == ExecutionStatus.Warning)
        {
            result = BackupStatuses.Warning;
        }
        else if (new[]
                {
                    ExecutionStatus.InterruptedBySchedule, ExecutionStatus.Interrupted, ExecutionStatus.WaitingForEnoughSpaceInterrupted
                }.
            Contains(this.Status().Mode))
        {
            result = BackupStatuses.Interrupted;
        }
        return result;
    }
    
    protected internal CBackupStatuses GetWebBackupStatus()
    {
        // Same mapping for the web enum, except that Warning maps to Failed here.
        var result = CBackupStatuses.Success;
        if (this.Status().Mode == ExecutionStatus.Error)
        {
            result = CBackupStatuses.Failed;
        }
        else if (this.Status().Mode == ExecutionStatus.Warning)
        {
            result = CBackupStatuses.Failed;
        }
        else if (new[]
                {
                    ExecutionStatus.InterruptedBySchedule, ExecutionStatus.Interrupted, ExecutionStatus.WaitingForEnoughSpaceInterrupted
                }.
            Contains(this.Status().Mode))
        {
            result = CBackupStatuses.Interrupted;
        }
        return result;
    }
    
    protected bool IsBackupSuccessful()
    {
        // Which mapping is used depends on EnvironmentInfo.ad(): false selects the web mapping and
        // true the client one. A Warning therefore counts as failed on the web path but not on the
        // client path.
        if (!EnvironmentInfo.ad())
        {
            return this.GetWebBackupStatus() == CBackupStatuses.Success;
        }
        return this.GetClientBackupStatus() == BackupStatuses.Success;
    }
    
    protected bool IsBackupFailed()
    {
        if (!EnvironmentInfo.ad())
        {
            return this.GetWebBackupStatus() == CBackupStatuses.Failed;
        }
        return this.GetClientBackupStatus() == BackupStatuses.Failed;
    }
    
    public string GetBackupStatusText()
    {
        if (!EnvironmentInfo.ad())
        {
            return this.GetWebBackupStatus().ToString();
        }
        return this.GetClientBackupStatus().ToString();
    }
    
    protected CBackupCloudStorageProvider GetWebStorageProvider()
    {
        return GetWebProviderType(this.PlanConnection);
    }
    
    protected CloudStorageProvider GetClientStorageProvider()
    {
        return GetClientProviderType(this.PlanConnection);
    }
    
    protected static CBackupCloudStorageProvider GetWebProviderType(BaseConnection connection)
    {
        // The connection is dereferenced, so callers pass a non-null one; FillWebNotification
        // checks for that first.
        return connection.GetCloudStorageProviderType;
    }
    
    protected static CloudStorageProvider GetClientProviderType(BaseConnection connection)
    {
        return MBSWebHelper.GetProviderMBS(connection);
    }
    
    protected CActionCommandInfo GetWebPreActionCommand()
    {
        // Returns null when the plan has no enabled pre-action; BuildReport and the notifications
        // test for null before reading fields.
        if (this.Plan().Actions != null && this.Plan().Actions.Pre != null && this.Plan().Actions.Pre.Enabled)
        {
            return this.CreateWebActionInfo(this.Plan().Actions.Pre);
        }
        return null;
    }
    
    protected ActionCommandInfo GetClientPreActionCommand()
    {
        if (this.Plan().Actions != null && this.Plan().Actions.Pre != null && this.Plan().Actions.Pre.Enabled)
        {
            return this.CreateClientActionInfo(this.Plan().Actions.Pre);
        }
        return null;
    }
    
    protected CActionCommandInfo GetWebPostActionCommand()
    {
        if (this.Plan().Actions != null && this.Plan().Actions.Post != null && this.Plan().Actions.Post.Enabled)
        {
            return this.CreateWebActionInfo(this.Plan().Actions.Post);
        }
        return null;
    }
    
    protected ActionCommandInfo GetClientPostActionCommand()
    {
        if (this.Plan().Actions != null && this.Plan().Actions.Post != null && this.Plan().Actions.Post.Enabled)
        {
            return this.CreateClientActionInfo(this.Plan().Actions.Post);
        }
        return null;
    }
    
    protected CActionCommandInfo CreateWebActionInfo(BackupAction action)
    {
        // The result is decided by two flags: not executed gives NotStarted, executed and failed
        // gives Error, and executed and not failed gives OK. Command and error message are copied
        // in every case.
        var actionCommandInfo = new CActionCommandInfo();
        actionCommandInfo.Command = action.CommandLine;
        actionCommandInfo.ErrorMessage = action.ErrorMessage;
        if (!action.Executed)
        {
            actionCommandInfo.Result = CActionCommandResult.NotStarted;
        }
        else if (action.Executed && action.Failed)
        {
            actionCommandInfo.Result = CActionCommandResult.Error;
        }
        else if (action.Executed && !action.Failed)
        {
            actionCommandInfo.Result = CActionCommandResult.OK;
        }
        return actionCommandInfo;
    }
    
    protected ActionCommandInfo CreateClientActionInfo(BackupAction action)
    {
        // Same rules as CreateWebActionInfo, filling the client types used by
        // FillClientNotification.
        var actionCommandInfo = new ActionCommandInfo();
        actionCommandInfo.Command = action.CommandLine;
        actionCommandInfo.ErrorMessage = action.ErrorMessage;
        if (!action.Executed)
        {
            actionCommandInfo.Result = ActionCommandResult.NotStarted;
        }
        else if (action.Executed && action.Failed)
        {
            actionCommandInfo.Result = ActionCommandResult.Error;
        }
        else if (action.Executed && !action.Failed)
        {
            actionCommandInfo.Result = ActionCommandResult.OK;
        }
        return actionCommandInfo;
    }
    
    protected CCostEstimatesInfo GetCostEstimates()
    {
        // Returns null when cost estimation is off, when the connection is restore-only, or when
        // reading the values throws, which is logged. CurrentDataSize is 0 before PrepareBackup
        // creates Transfer. Each call builds a new object and reads the data size again.
        CCostEstimatesInfo result = null;
        try
        {
            if (this.PlanConnection.CostShowEstimation && !this.PlanConnection.IsRestoreOnly)
            {
                result = new CCostEstimatesInfo();
                result.CurrentDataSize = this.Transfer == null ? 0L : this.Transfer.H(true);
                result.PriceGB = this.PlanConnection.CostPriceGB;
                result.ThresholdCost = this.PlanConnection.CostThreshold;
                result.UseThreshold = this.PlanConnection.CostThresholdEnabled;
            }
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.p(), ex);
        }
        return result;
    }
    
    protected string GetCostThresholdMessage()
    {
        // Returns an empty string unless estimates exist and the threshold is in use; otherwise
        // the threshold is formatted into the message.
        if (this.GetCostEstimates() == null || !this.GetCostEstimates().UseThreshold)
        {
            return string.Empty;
        }
        return string.Format(LocalizedStrings.Messages.Q(), this.GetCostEstimates().ThresholdCost);
    }
    
    protected string GetCostWarningMessage()
    {
        if (this.GetCostEstimates() == null || !this.GetCostEstimates().UseThreshold)
        {
            return string.Empty;
        }
        // The data size in bytes is turned into GiB by three divisions by 1024, then multiplied by
        // the price per GB to give the estimated cost.
        var dataSizeGb = this.GetCostEstimates().CurrentDataSize / 1024d / 1024d / 1024d;
        var cost = this.GetCostEstimates().PriceGB * dataSizeGb;
        var warningCost = 0.0;
        // A threshold of zero or less leaves warningCost at 0, and both checks below then return nothing.
        if (this.GetCostEstimates().ThresholdCost > 0.0)
        {
            // warningCost is ninety percent of the threshold; a threshold of 100 gives 90.
            warningCost = this.GetCostEstimates().ThresholdCost - this.GetCostEstimates().ThresholdCost * 0.1;
        }
        // Example at 0.02 per GB with a threshold of 100: 4750 GiB costs 95, which is at least 90
        // and under 100, so the near-threshold message is returned. 5000 GiB costs 100 and gets
        // the second message. A cost of 0 never warns.
        if (warningCost != 0.0 && cost != 0.0 && cost >= warningCost && cost < this.GetCostEstimates().ThresholdCost)
        {
            return LocalizedStrings.Messages.q();
        }
        if (warningCost != 0.0 && cost != 0.0 && cost >= this.GetCostEstimates().ThresholdCost)
        {
            return LocalizedStrings.Messages.R();
        }
        return string.Empty;
    }
    
    protected BackupReportClient BuildReport()
    {
        // The computer name shows the backup path as well when the two differ under ordinal,
        // case-sensitive comparison. The plan's actual connection must not be null here.
        var text = Environment.MachineName;
        if (string.CompareOrdinal(text, this.Plan().GetActualConnection().BackupPath) != 0)
        {
            text = string.Format(LocalizedStrings.Messages.r(), text, this.Plan().GetActualConnection().BackupPath);
        }
        var report = new BackupReportClient();
        report.B(this.GetErrorMessage());
        report.b(this.Plan().Name);
        report.C(text);
        report.c(this.Plan().GetActualConnection().Bucket);
        report.D(TordaFenLogger.TimeSpanToString(this.Status().ElapsedTime));
        report.d(Assembly.GetExecutingAssembly().GetName().Version.ToString());
        report.E(EngineSettings.ProductAlias);
        report.e(this.GetWebPreActionCommand() == null ? string.Empty : this.GetWebPreActionCommand().Command);
        report.F(this.GetWebPreActionCommand() == null ? string.Empty : this.GetWebPreActionCommand().Result.ToString());
        report.f(this.GetWebPreActionCommand() == null ? string.Empty : this.GetWebPreActionCommand().ErrorMessage);
        report.G(this.GetWebPostActionCommand() == null ? string.Empty : this.GetWebPostActionCommand().Command);
        report.g(this.GetWebPostActionCommand() == null ? string.Empty : this.GetWebPostActionCommand().Result.ToString());
        report.H(this.GetWebPostActionCommand() == null ? string.Empty : this.GetWebPostActionCommand().ErrorMessage);
        report.h(this.GetCostThresholdMessage());
        report.I(this.GetCostWarningMessage());
        report.i(EngineSettings.ProductID);
        report.J(this.Status().LastRunTime.ToString(CultureInfo.CurrentCulture));
        // Success here follows IsBackupSuccessful, so it depends on which status mapping is
        // active.
        report.A(this.IsBackupSuccessful());
        report.j(this.Plan().Notification.Subject);
        report.a(this.IsEnabled);
        return report;
    }
    
    protected internal void FillClientNotification(BackupNotificationBase notification)
    {
        // Unlike BuildReport, a null connection is tolerated: the name check and DestinationID are
        // skipped.
        var text = Environment.MachineName;
        var actualConnection = this.Plan().GetActualConnection();
        if (actualConnection != null && string.CompareOrdinal(text, actualConnection.BackupPath) != 0)
        {
            text = string.Format(LocalizedStrings.Messages.r(), text, actualConnection.BackupPath);
        }
        notification.PlanID = this.Plan().ID;
        notification.ComputerName = text;
        notification.PlanName = this.Plan().Name;
        notification.RunOn = this.Status().LastRunTime.ToString(CultureInfo.CurrentCulture);
        notification.Duration = TordaFenLogger.TimeSpanToString(this.Status().ElapsedTime);
        notification.BuildNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        if (this.PlanConnection != null)
        {
            notification.DestinationID = this.PlanConnection.ID;
        }
        notification.Serial = aaN<rl>.F();
        notification.BackupStatus = this.GetClientBackupStatus();
        notification.Message = this.GetErrorMessage();
        // StorageProvider is assigned twice from the same PlanConnection; the later assignment
        // below is the one that remains.
        notification.StorageProvider = GetClientProviderType(this.PlanConnection);
        notification.PreBackupCommand = this.GetClientPreActionCommand();
        notification.PostBackupCommand = this.GetClientPostActionCommand();
        notification.PlanType = this.GetPlanType;
        notification.ProductID = new Guid(EngineSettings.ProductID);
        notification.AccountID = MBSWebHelper.GetAccountIDForNotification(this.PlanConnection);
        notification.OwnerID = EngineSettings.SGOwnerID;
        notification.SendNotificationToEndUser = this.ShouldSendNotification();
        notification.FinishDateUTC = DateTime.UtcNow;
        notification.NextRunDateUTC = this.GetNextRunDate();
        // PrefixName and UserEmailValue hold the values set by NotifyPlanStarted, or empty strings
        // when it did not run.
        notification.PrefixName = this.PrefixName;
        notification.SessionID = this.SessionId;
        notification.StartDateUTC = this.StartTime;
        notification.StorageProvider = this.GetClientStorageProvider();
        notification.UserEmail = this.UserEmailValue;
        notification.BackupObjectType = this.GetBackupObjectType();
        try
        {
            var diskUtil = new PC();
            // Only volumes with a non-empty mount point description are reported, each tagged with
            // its disk's model. Any failure is logged and DiskInfo keeps its earlier value.
            var list = diskUtil.A(null);
            var list2 = new List<DiskBackupInfo>();
            foreach (DiskInfoCommunication diskInfoCommunication in list)
            {
                foreach (VolumeInfoCommunication volumeInfoCommunication in diskInfoCommunication.Volumes)
                {
                    if (!string.IsNullOrEmpty(volumeInfoCommunication.MountPointsInfo))
                    {
                        list2.Add(new DiskBackupInfo
                                      {
                                          Length = volumeInfoCommunication.Length,
                                          Label = volumeInfoCommunication.Label,
                                          Model = diskInfoCommunication.Model,
                                          MountPointsInfo = volumeInfoCommunication.MountPointsInfo,
                                          UsedSpace = volumeInfoCommunication.UsedSpace
                                      });
                    }
                }
            }
            notification.DiskInfo = list2.ToArray();
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.S(), ex);
        }
    }
    
    public void FillWebNotification(CBackupNotificationBase notification)
    {
        // The web notification takes email and user name from the notification settings rather
        // than UserEmailValue. Provider, bucket and cost estimates are filled only when a
        // connection exists.
        var text = Environment.MachineName;
        if (this.PlanConnection != null && string.CompareOrdinal(text, this.PlanConnection.BackupPath) != 0)
        {
            text = string.Format(LocalizedStrings.Messages.r(), text, this.PlanConnection.BackupPath);
        }
        notification.ComputerName = text;
        notification.PlanName = this.Plan().Name;
        notification.RunOn = this.Status().LastRunTime.ToString(CultureInfo.CurrentCulture);
        notification.Duration = TordaFenLogger.TimeSpanToString(this.Status().ElapsedTime);
        notification.BuildNumber = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        notification.UserEmail = EngineSettings.Instance.NotificationSettings.Email;
        notification.Serial = aaN<rl>.F();
        notification.BackupStatus = this.GetWebBackupStatus();
        notification.Message = this.GetErrorMessage();
        if (this.PlanConnection != null)
        {
            notification.StorageProvider = GetWebProviderType(this.PlanConnection);
            notification.BucketName = this.PlanConnection.Bucket;
            notification.CostEstimatesInfo = this.GetCostEstimates();
        }
        notification.PreBackupCommand = this.GetWebPreActionCommand();
        notification.PostBackupCommand = this.GetWebPostActionCommand();
        // IsEnabled true marks the plan as real-time in the notification, false as scheduled.
        notification.PlanType = this.IsEnabled ? CBackupPlanTypes.RealTime : CBackupPlanTypes.Scheduled;
        notification.Alias = EngineSettings.ProductAlias;
        notification.UserName = EngineSettings.Instance.NotificationSettings.UserName;
        notification.Subject = this.Plan().Notification.Subject;
        notification.ProductID = EngineSettings.ProductID;
    }
    
    protected virtual bool IsNotificationAllowed
    {
        // Notifications are allowed when EnvironmentInfo.ad() or ErrorPolicy.b() holds; subclasses
        // may widen or narrow this.
        get { return EnvironmentInfo.ad() || ErrorPolicy.b(); }
    }
    
    protected void SendFinalNotifications()
    {
        // OnBeforeFinish runs first so subclasses can adjust state before notifications read it.
        // The notification part and the event log part sit in separate try blocks, so a failure in
        // one does not skip the other.
        this.OnBeforeFinish();
        Logger.Info(LocalizedStrings.Messages.s());
        try
        {
            if (!EnvironmentInfo.ad())
            {
                // When EnvironmentInfo.ad() is false, an email goes out only if
                // ShouldSendNotification and IsNotificationAllowed both hold, through SMTP when
                // EnvironmentInfo.R() holds and the SMTP server is configured. A common finished
                // notification follows when ErrorPolicy.b() holds.
                if (this.ShouldSendNotification() && this.IsNotificationAllowed)
                {
                    if (EnvironmentInfo.R() && EngineSettings.Instance.NotificationSettings.UseSMTPServer)
                    {
                        this.SendSmtpNotification();
                        Logger.Info(LocalizedStrings.Messages.T() +
                                     EngineSettings.Instance.NotificationSettings.Email);
                    }
                    else
                    {
                        this.SendEmailNotification();
                        Logger.Info(LocalizedStrings.Messages.t() + EngineSettings.Instance.NotificationSettings.Email);
                    }
                }
                if (ErrorPolicy.b())
                {
                    this.SendCommonFinishedNotification();
                }
            }
            else
            {
                // When EnvironmentInfo.ad() is true, the common finished notification is sent in
                // every case, and ShouldSendNotification only decides whether a log line is
                // written.
                this.SendCommonFinishedNotification();
                if (this.ShouldSendNotification())
                {
                    Logger.Info(LocalizedStrings.Messages.U());
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.u(), ex);
        }
        finally
        {
            // The timestamp is updated even when sending threw, so IsInstantNotificationDue
            // measures from this attempt.
            this.SetLastNotificationTime(DateTime.Now);
        }
        try
        {
            if (this.Plan().WindowsEventLogNotification != null && this.Plan().WindowsEventLogNotification.SendNotification)
            {
                Logger.Info(LocalizedStrings.Messages.V());
                // The event log entry is written when OnlyOnFailure is off, or when it is on and
                // IsBackupFailed reports a failure.
                if (this.Plan().WindowsEventLogNotification.OnlyOnFailure && this.IsBackupFailed() || !this.Plan().WindowsEventLogNotification.OnlyOnFailure)
                {
                    Logger.Info(LocalizedStrings.Messages.v());
                    try
                    {
                        var message = this.GetEventLogMessage();
                        var entryType = this.GetEventLogType();
                        EventLog.WriteEntry(EngineSettings.GetEventlogSource(), message, entryType);
                    }
                    catch (Exception ex)
                    {
                        // Argument, invalid-operation and Win32 errors from writing the event log
                        // only log a warning; any other exception is rethrown to the outer catch,
                        // where it is logged as an error.
                        if (ex is ArgumentException || ex is InvalidOperationException ||
                            ex is Win32Exception)
                        {
                            Logger.Warn(LocalizedStrings.Messages.W(), ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    Logger.Info(LocalizedStrings.Messages.w());
                }
            }
        }
        catch (Exception ex2)
        {
            Logger.Error(LocalizedStrings.Messages.X(), ex2);
        }
    }
    
    protected virtual string GetErrorMessage()
    {
        // The message is empty when the status carries no error.
        if (this.Status().Error != null)
        {
            return this.Status().Error.Message;
        }
        return string.Empty;
    }
    
    protected virtual void OnBeforeFinish()
    {
    }
    
    protected virtual void SendFinishedNotification(BackupStatuses backupStatus)
    {
        // The passed status replaces the one computed by FillClientNotification; Interrupt uses
        // this to send Interrupted while the run is still going.
        var commonBackupNotification = new CommonBackupNotification();
        this.FillClientNotification(commonBackupNotification);
        commonBackupNotification.BackupStatus = backupStatus;
        BackupNotification2Proxy.CommonFinishedNotification(commonBackupNotification, this.CancelToken);
    }
    
    protected virtual BackupObjectTypes GetBackupObjectType()
    {
        return BackupObjectTypes.SGPlan;
    }
    
    protected virtual void SendCommonFinishedNotification()
    {
        // Unlike SendFinishedNotification, the status is the one mapped from the current mode.
        var commonBackupNotification = new CommonBackupNotification();
        this.FillClientNotification(commonBackupNotification);
        BackupNotification2Proxy.CommonFinishedNotification(commonBackupNotification, this.CancelToken);
    }
    
    protected virtual void SendEmailNotification()
    {
        // Subclasses that send email must override this; the base throws, and
        // SendFinalNotifications catches and logs the exception.
        throw new NotSupportedException();
    }
    
    protected virtual void SendSmtpNotification()
    {
        throw new NotSupportedException();
    }
    
    protected virtual string GetEventLogMessage()
    {
        throw new NotSupportedException();
    }
    
    public virtual bool ShouldSendNotification()
    {
        // With OnlyOnFailure set, only Error, Warning and InterruptedBySchedule count as failures;
        // a manual Interrupted run or a Completed run then sends nothing. Without it the plan's
        // SendNotification flag decides alone.
        var send = this.Plan().Notification.SendNotification;
        if (this.Plan().Notification.OnlyOnFailure && this.Status().Mode != ExecutionStatus.Error &&
            this.Status().Mode != ExecutionStatus.Warning && this.Status().Mode != ExecutionStatus.InterruptedBySchedule)
        {
            send = false;
        }
        return send;
    }
    
    private void OnProgress(object sender, ProgressArgs args)
    {
        // The first progress event switches the mode to Uploading unless the run is already
        // uploading or in Error, Warning or one of the three interrupted modes, so a terminal mode
        // is not overwritten.
        if (this.Status().Mode != ExecutionStatus.Uploading && this.Status().Mode != ExecutionStatus.Error &&
            this.Status().Mode != ExecutionStatus.Warning && !new[]
                {
                    ExecutionStatus.InterruptedBySchedule, ExecutionStatus.Interrupted, ExecutionStatus.WaitingForEnoughSpaceInterrupted
                }.
                Contains(this.Status().Mode))
        {
            Logger.Info(LocalizedStrings.Messages.x());
            this.Status().Save(ExecutionStatus.Uploading);
        }
        this.Status().Description = args.GetDescription();
        this.Status().Progress = args.GetProgress();
        this.Status().Save();
        // Progress callbacks are how an interruption reaches the history database work: cancel is
        // requested on every event once InterruptedReason is set.
        if (this.InterruptedReason != EngineInterruptedReason.None)
        {
            args.SetCancelRequested(true);
        }
    }
    
    protected virtual void PrepareBackup()
    {
        // Nothing here runs after an interruption. SyncBeforeRun first brings the history database
        // in line with the storage, then a HistoryComparer is configured with all include flags.
        // For restore-only connections, History stays null and no limits are applied.
        Logger.Info(LocalizedStrings.Messages.Y());
        if (this.InterruptedReason == EngineInterruptedReason.None && this.Plan().SyncBeforeRun)
        {
            Logger.Info(LocalizedStrings.Messages.y());
            var dataSyncing = new HistoryDatabaseUtil(this.Plan().GetActualConnection(), null);
            dataSyncing.A(null, null, false);
        }
        if (this.InterruptedReason == EngineInterruptedReason.None)
        {
            this.Transfer = new HistoryComparer(this.PlanConnection, !this.Connection().IsRestoreOnly, this.HasDeduplication);
            this.Transfer.SetIncludeAccountId(true);
            this.Transfer.SetIncludeBackupId(true);
            this.Transfer.SetIncludeRestore(true);
            this.Transfer.SetIncludeDir(true);
            this.Transfer.SetIncludeFile(true);
            this.Transfer.SetIncludeWithDeletedStatus(true);
            this.Transfer.SetIsPeriodUnion(true);
            this.Transfer.B(true);
            this.Transfer.g(true);
            if (!this.Connection().IsRestoreOnly)
            {
                this.History = this.Transfer.B();
                if (EnvironmentInfo.ad())
                {
                    if (BaseConnection.IsMBSConnection(this.Plan().GetActualConnection()))
                    {
                        // Example: a space limit of 100 GB with 60 GB used leaves 40 GB in
                        // SpaceAvailable; the restore figures follow the same rule. Limits is
                        // non-null on this path because the constructor creates it when
                        // EnvironmentInfo.ad() holds.
                        this.SpaceAvailable = this.Limits.SpaceLimit - this.Limits.UsedSpace;
                        this.SpaceLimitType = this.Limits.SpaceLimitType;
                        this.RestoreAvailable = this.Limits.RestoreLimit - this.Limits.RestoreUsed;
                        Logger.Info(LocalizedStrings.Messages.Z(), ByteEncoder.B(this.Limits.SpaceLimit),
                                      ByteEncoder.B(this.Limits.UsedSpace),
                                      ByteEncoder.B(this.SpaceAvailable), this.Limits.SpaceLimitType);
                        Logger.Info(LocalizedStrings.Messages.z(), ByteEncoder.B(this.Limits.RestoreLimit),
                                      ByteEncoder.B(this.Limits.RestoreUsed),
                                      ByteEncoder.B(this.RestoreAvailable));
                    }
                    // Hybrid limits apply only when a hybrid connection exists, it is not a file
                    // system connection, and CheckLicenseAndAccount found limits for it.
                    if (this.Plan().GetActualHybridConnection() != null &&
                        !(this.Plan().GetActualHybridConnection() is FileSystemConnection) && this.HybridLimits != null)
                    {
                        this.HybridSpaceAvailable = this.HybridLimits.SpaceLimit - this.HybridLimits.UsedSpace;
                        Logger.Info(LocalizedStrings.Messages.aA(), ByteEncoder.B(this.HybridLimits.SpaceLimit),
                                      ByteEncoder.B(this.HybridLimits.UsedSpace),
                                      ByteEncoder.B(this.HybridSpaceAvailable));
                        return;
                    }
                }
                else
                {
                    // When EnvironmentInfo.ad() is false, an enabled cost threshold caps
                    // SpaceAvailable at the bytes the threshold still pays for.
                    if (this.PlanConnection.CostThresholdEnabled && this.PlanConnection.CostShowEstimation)
                    {
                        var uploadedBytes = this.History.A(true);
                        try
                        {
                            // Converts the cost threshold into the bytes still affordable at the
                            // per-GB price, minus the bytes already counted. Example: a threshold
                            // of 10 at 0.02 per GB is 500 GiB, which is 536870912000 bytes, less
                            // uploadedBytes. A price of zero gives infinity, and the checked cast then
                            // throws.
                            this.SpaceAvailable = checked((long)(this.PlanConnection.CostThreshold * 1024.0 * 1024.0 *
                                             1024.0 / this.PlanConnection.CostPriceGB - uploadedBytes));
                        }
                        catch (OverflowException)
                        {
                            this.SpaceAvailable = long.MaxValue;
                        }
                    }
                    // When EnvironmentInfo.av() is below long.MaxValue and the license is not
                    // bypassed, license space can lower the cap further. Example: the cost cap
                    // leaves 500 GB and GetLicenseSpace reports 200 GB available, so
                    // SpaceAvailable becomes 200 GB, IsLocalLimited is set and
                    // RestoreAvailableLocal takes GetLicenseSpace's limit output. A larger license
                    // figure leaves all three unchanged.
                    if (EnvironmentInfo.av() < long.MaxValue && !this.IsLicenseBypassedState())
                    {
                        long num = 0L;
                        long num2 = 0L;
                        this.GetLicenseSpace(this.Plan().GetActualConnection(), ref num, ref num2);
                        if (num < this.SpaceAvailable)
                        {
                            this.SpaceAvailable = num;
                            this.IsLocalLimited = true;
                            this.RestoreAvailableLocal = num2;
                        }
                        if (this.Plan().GetActualHybridConnection() != null)
                        {
                            long num3 = 0L;
                            long num4 = 0L;
                            this.GetLicenseSpace(this.Plan().GetActualHybridConnection(), ref num3, ref num4);
                            if (num3 < this.HybridSpaceAvailable)
                            {
                                this.HybridSpaceAvailable = num3;
                                this.IsHybridLimited = true;
                                this.HybridRestoreAvailable = num4;
                            }
                        }
                    }
                }
            }
        }
    }
    
    private void GetLicenseSpace(BaseConnection connection, ref long available, ref long limit)
    {
        // The limit is chosen by connection kind, and the usage summed by History.A over all
        // configured accounts of the same kind is subtracted: file system accounts, Glacier
        // accounts, or all others. Example: a 1 TB limit with 300 GB used gives 700 GB available;
        // usage above the limit gives a negative value.
        if (connection is FileSystemConnection)
        {
            limit = EnvironmentInfo.aV();
            available = limit - this.History.A(
                EngineSettings.Instance.Accounts.Where(engineConnLocalHDDCondition));
            return;
        }
        if (connection is GlacierConnection)
        {
            limit = EnvironmentInfo.aW();
            available = limit - this.History.A(
                EngineSettings.Instance.Accounts.Where(engineConnGlacierCondition));
            return;
        }
        limit = EnvironmentInfo.av();
        available = limit - this.History.A(
            EngineSettings.Instance.Accounts.Where(engineConnOtherCondition));
    }
    
    protected virtual void RunPostAction(bool force = false)
    {
        // Skipped when EnvironmentInfo.r() is false. An interruption also skips it unless force is
        // true; force bypasses only that check.
        if (!EnvironmentInfo.r())
        {
            return;
        }
        if (!force && this.InterruptedReason != EngineInterruptedReason.None)
        {
            return;
        }
        // GetFinalStatus(false) resolves the status without logging or saving. Without
        // RunOnBackupFailure, the post-action runs only when that status would be Completed, so
        // any warning, including a free-space warning, prevents it. Real-time schedules never run
        // it.
        if (this.Plan().Schedule.RecurType == RecurType.RealTime || this.Plan().Actions == null ||
            this.Plan().Actions.Post == null || !this.Plan().Actions.Post.Enabled ||
            (!this.Plan().Actions.Post.RunOnBackupFailure && this.GetFinalStatus(false) != ExecutionStatus.Completed))
        {
            return;
        }
        this.Status().Save(ExecutionStatus.PostAction);
        Stopwatch stopwatch = Stopwatch.StartNew();
        this.Plan().Actions.Post.Run();
        var errorMessage = this.Plan().Actions.Post.Failed ? this.Plan().Actions.Post.ErrorMessage : null;
        // The report carries the error message only when the action failed; the failure later
        // resolves to Warning in ResolveFinalStatus.
        var report = new OperationReport(this.Plan().GetActualConnection(), errorMessage, OperationTypes.BackupPostAction,
                                 this.Plan().Actions.Post.FullCommandLine, 0L, this.Plan().ID, DateTime.Now, (int)stopwatch.Elapsed.TotalSeconds);
        ErrorReporter.Add(report);
    }
    
    public void SetFatalError(Exception exception)
    {
        // The exception is stored before interrupting so ResolveFinalStatus finds it; if the run
        // was already interrupted, the exception is still kept but Interrupt returns early.
        this.FatalException = exception;
        this.Interrupt(EngineInterruptedReason.FatalError);
    }
    
    internal virtual void Interrupt(EngineInterruptedReason reason)
    {
        var lockTaken = false;
        try
        {
            // The whole interruption runs under StatusLock, and only the first call does the work;
            // later calls see IsInterrupted and return. The Interrupted notification goes out
            // before the reason is stored, then the cancel token, both actions and the current
            // processor are cancelled, and the mode is saved as Finalizing.
            Monitor.Enter(this.StatusLock, ref lockTaken);
            if (this.IsInterrupted)
            {
                return;
            }
            if (EnvironmentInfo.ad() || ErrorPolicy.b())
            {
                this.SendFinishedNotification(BackupStatuses.Interrupted);
            }
            Logger.Warn(LocalizedStrings.Messages.aa(), reason);
            this.InterruptedReason = reason;
            this.CancelToken.Cancel();
            if (this.Plan().Actions != null)
            {
                if (this.Plan().Actions.Pre != null)
                {
                    this.Plan().Actions.Pre.Cancel();
                }
                if (this.Plan().Actions.Post != null)
                {
                    this.Plan().Actions.Post.Cancel();
                }
            }
            // A processor exists only between CreateTransfer and OnTransferCompleted; failures
            // while stopping it are only logged so the interruption still completes.
            if (this.processor != null)
            {
                try
                {
                    this.processor.d();
                    Logger.Warn(LocalizedStrings.Messages.aB());
                }
                catch (Exception ex)
                {
                    Logger.Error(LocalizedStrings.Messages.ab(), ex);
                }
            }
            this.Status().Save(ExecutionStatus.Finalizing);
            this.IsInterrupted = true;
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(this.StatusLock);
            }
        }
    }
    
    protected bool IsInterruptedState()
    {
        // True once any reason is stored, which can also come from a failed pre-action or
        // signature check without Interrupt being called.
        return this.InterruptedReason != EngineInterruptedReason.None;
    }
    
    protected void ThrowIfInterrupted()
    {
        if (this.IsInterruptedState())
        {
            // Throwing OperationCanceledException lets Run's catch save Error without overwriting
            // Status().Error with this exception.
            throw new OperationCanceledException();
        }
    }
    
    protected void EnsureConnection()
    {
        // The connection is resolved again only when it is missing; a plan that still has none
        // throws AccountNotDefinedException, which CreateError turns into AccountNotDefinedError.
        if (this.PlanConnection == null)
        {
            this.PlanConnection = this.CurrentPlan.GetActualConnection();
            if (this.PlanConnection == null)
            {
                throw new AccountNotDefinedException();
            }
        }
    }
    
    protected virtual void InitializeRun()
    {
        // Order matters: the connection must exist before cloud options, the plan flag and error
        // reporting use it. The progress handler added here is removed again in Dispose. The
        // save-in-cloud mutex comes last, after the connection whose ID names it.
        this.EnsureConnection();
        this.PlanConnection.SetCloudOptions();
        this.SetPlanFlag();
        BandwidthMonitor.A(new EventHandler<Td>(this.OnPlanFlagChanged));
        EngineSettings.Instance.EnableBandwidthWatcher();
        ErrorReporter.A(this.PlanConnection);
        ErrorReporter.A(this.Plan().ID, this.Status(), new TimeSpan(0L), 0L, this.Plan().Name);
        HistoryDatabaseUtil.AddProgressHandler(new EventHandler<ProgressArgs>(this.OnProgress));
        this.AcquireSaveInCloudMutex();
    }
    
    protected void OnPlanFlagChanged(object sender, Td args)
    {
        // A flag without data is logged and ignored. Otherwise the change applies only when its
        // plan ID matches and its plan folder equals the default settings folder, compared without
        // trailing backslashes and ignoring case.
        var planFlag = args.A();
        if (planFlag == null)
        {
            Logger.Error(LocalizedStrings.Messages.aC(), new object[0]);
            return;
        }
        var settingsFolder = EngineSettings.DefaultSettingsFolder.TrimEnd('\\');
        var planFolder = planFlag.PlanFolder.TrimEnd('\\');
        if (planFlag.PlanID != this.Plan().ID || string.Compare(settingsFolder, planFolder, StringComparison.OrdinalIgnoreCase) != 0)
        {
            return;
        }
        try
        {
            // Both interrupt requests first clear the pause state and set the pause event, so
            // workers blocked in WaitIfPaused wake up and can see the interruption that follows.
            if (planFlag.ForceInterrupt)
            {
                this.Status().PauseResumeInProgress = false;
                this.Status().StopPauseTimer();
                this.SetPaused(false);
                this.ResumeWorkers();
                Logger.Warn(LocalizedStrings.Messages.ac());
                this.Interrupt(EngineInterruptedReason.Manual);
            }
            else if (planFlag.InterruptBySchedule)
            {
                this.Status().PauseResumeInProgress = false;
                this.Status().StopPauseTimer();
                this.SetPaused(false);
                this.ResumeWorkers();
                Logger.Warn(LocalizedStrings.Messages.aD());
                this.Interrupt(EngineInterruptedReason.Schedule);
            }
            else if (planFlag.Paused && !this.IsPaused() && !this.Status().PauseResumeInProgress)
            {
                this.SetPaused(true);
                Logger.Info(LocalizedStrings.Messages.ad());
                this.Status().PauseResumeInProgress = true;
                this.Status().StartPauseTimer();
                this.PauseWorkers();
                if (this.pausedHandlers != null)
                {
                    this.pausedHandlers(this, EventArgs.Empty);
                }
            }
            else if (!planFlag.Paused && this.IsPaused() && !this.Status().PauseResumeInProgress)
            {
                this.SetPaused(false);
                Logger.Info(LocalizedStrings.Messages.aE());
                this.Status().PauseResumeInProgress = true;
                this.Status().StopPauseTimer();
                this.ResumeWorkers();
                if (this.resumedHandlers != null)
                {
                    this.resumedHandlers(this, EventArgs.Empty);
                }
            }
            else if (planFlag.RunParallelJob)
            {
                this.SetPaused(false);
                Logger.Info(LocalizedStrings.Messages.ae());
                // Parallel job data is handed to RunParallelJob, which does nothing in this base
                // class.
                this.RunParallelJob(planFlag.ParallelJobData);
            }
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.aF(), ex);
        }
    }
    
    public virtual void RunParallelJob(string jobData)
    {
    }
    
    private void ValidateSignatures(BasePlan plan)
    {
        // Each failure sets FatalError as the reason and throws SignatureDoesNotMatchException
        // into Run's catch. invalidPlanSignature is set only for the plan check, which lets
        // CreateError return an InvalidSigantureError there and a GeneralError for the other two.
        this.invalidPlanSignature = false;
        if (!EngineSettings.Instance.IsSignatureValid)
        {
            this.InterruptedReason = EngineInterruptedReason.FatalError;
            throw new SignatureDoesNotMatchException(Resources.strSettingsFileSignatureInvalid);
        }
        // A plan fails when its signature check fails, or when it has no signature at all while a
        // master password is set.
        if (!plan.IsSignatureValid || plan.Signature == null && !string.IsNullOrEmpty(EngineSettings.Instance.MasterPassword))
        {
            this.InterruptedReason = EngineInterruptedReason.FatalError;
            this.invalidPlanSignature = true;
            throw new SignatureDoesNotMatchException(Resources.strPlanFileSignatureInvalid);
        }
        if (plan.HasSettingsDecryptionFailure)
        {
            this.InterruptedReason = EngineInterruptedReason.FatalError;
            throw new SignatureDoesNotMatchException(Resources.strCantDecryptPlanPassword);
        }
    }
    
    public bool Run()
    {
        try
        {
            // When EnvironmentInfo.ad() holds, the MBS user is set and the file at the path built
            // from the common settings folder exists, a registry value is deleted if reading it as
            // a string gives null, and the file is then deleted. Failures are only logged and the
            // run goes on.
            if (EnvironmentInfo.ad())
            {
                var text = BackupPathHelper.a(EngineSettings.CommonSettingsFolder, LocalizedStrings.Messages.af());
                if (!string.IsNullOrEmpty(EngineSettings.Instance.MBSUser) && DiskFileManager.C(text))
                {
                    try
                    {
                        var registryKey = Registry.LocalMachine.OpenSubKey(LocalizedStrings.Messages.aG(), true);
                        if (registryKey != null)
                        {
                            var value = LocalizedStrings.Messages.ag();
                            var value2 = registryKey.GetValue(value) as string;
                            if (value2 == null)
                            {
                                registryKey.DeleteValue(value, false);
                            }
                            registryKey.Close();
                        }
                        DiskFileManager.DeleteFile(text);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(LocalizedStrings.Messages.aH(), ex);
                    }
                }
            }
            // A false result ends the run with false and sends no final notifications; the finally
            // block still runs.
            if (!this.CheckLicenseAndAccount())
            {
                return false;
            }
            if (SupportChecker.a(this.Plan().GetActualConnection()))
            {
                EngineSettings.Instance.FindShareAndConnect(SupportChecker.B(this.Plan().GetActualConnection()));
            }
            if (SupportChecker.a(this.Plan().GetActualHybridConnection()))
            {
                EngineSettings.Instance.FindShareAndConnect(SupportChecker.B(this.Plan().GetActualHybridConnection()));
            }
            this.InitializeRun();
            // The start notification goes out only when EnvironmentInfo.ad() or ErrorPolicy.b()
            // holds. Its result can force a history resync or stop the run.
            if (EnvironmentInfo.ad() || ErrorPolicy.b())
            {
                var dataDeletingInfo = this.NotifyPlanStarted();
                if (dataDeletingInfo != null)
                {
                    // When a deletion window has both dates and the local database time, taken as
                    // UTC, is earlier than the window's finish, the history is synchronized again.
                    // Example: database time 10:00 UTC and finish 12:00 UTC gives a resync.
                    // FinishDate is marked UTC, not converted.
                    if (dataDeletingInfo.StartDate.HasValue && dataDeletingInfo.FinishDate.HasValue &&
                        BaseDatabaseUtil.A(this.Plan().GetActualConnection()).ToUniversalTime() <
                        DateTime.SpecifyKind(dataDeletingInfo.FinishDate.Value, DateTimeKind.Utc))
                    {
                        Logger.Info(LocalizedStrings.Messages.ah(), dataDeletingInfo.StartDate.Value.ToLocalTime(),
                                      dataDeletingInfo.FinishDate.Value.ToLocalTime(),
                                      BaseDatabaseUtil.A(this.Plan().GetActualConnection()));
                        var dataSyncing = new HistoryDatabaseUtil(this.Plan().GetActualConnection(), null);
                        dataSyncing.A(null, null, false);
                    }
                    else if (dataDeletingInfo.StartDate.HasValue && !dataDeletingInfo.FinishDate.HasValue)
                    {
                        Logger.Info(LocalizedStrings.Messages.aI(),
                                      dataDeletingInfo.StartDate.Value.ToLocalTime());
                        throw new
                            Exception(LocalizedStrings.Messages.ai());
                    }
                }
            }
            // Signatures are checked only after the start notification was sent, so a signature
            // failure still ends as a reported Error run.
            this.ValidateSignatures(this.Plan());
            this.LogConnectionInfo();
            this.PrepareEnvironment();
            this.RunPreAction();
            // RunBackupWork is skipped when the pre-action or an earlier interruption set a
            // reason; the later steps still run so the status is resolved and reported.
            if (this.InterruptedReason == EngineInterruptedReason.None)
            {
                this.RunBackupWork();
            }
            // Background work is awaited before the counters are totalled so they include it;
            // real-time runs skip the totals.
            BackgroundWork.GetInstance().WaitAll();
            if (!this.IsRealTime())
            {
                this.Status().UpdateTotalCounters();
                this.Status().Save();
            }
            this.RunPostAction(false);
            // OnBeforeRun runs after the post-action. With EnvironmentInfo.ad() its exceptions
            // reach the catch below; under ErrorPolicy.b() they are ignored; in other cases it is
            // not called.
            if (EnvironmentInfo.ad())
            {
                this.OnBeforeRun();
            }
            else if (ErrorPolicy.b())
            {
                try
                {
                    this.OnBeforeRun();
                }
                catch (Exception)
                {
                }
            }
            this.SaveFinalStatus();
            this.LogFinalStatistics();
            // A manual interruption skips the final notifications; Interrupt already sent an
            // Interrupted notification when EnvironmentInfo.ad() or ErrorPolicy.b() held.
            if (this.InterruptedReason != EngineInterruptedReason.Manual)
            {
                this.SendFinalNotifications();
            }
            this.LogRunSummary();
            this.Status().SaveAlways();
            // Only Completed counts as success; Warning and every interrupted mode return false.
            return this.Status().Mode == ExecutionStatus.Completed;
        }
        catch (Exception ex2)
        {
            Logger.Error(LocalizedStrings.Messages.aJ(), ex2);
            try
            {
                // On failure the remaining time is cleared and the error recorded, except for
                // cancellations, which keep the existing error. A StoreException is saved as
                // Warning and anything else as Error. Final notifications go out here even for a
                // manual interruption, and any failure in this block is only logged.
                if (this.Status() != null)
                {
                    this.Status().TimeLeft = new TimeSpan(0L);
                    if (!(ex2 is OperationCanceledException))
                    {
                        this.Status().Error = this.CreateError(ex2);
                    }
                    if (ex2 is StoreException)
                    {
                        this.Status().Save(ExecutionStatus.Warning);
                    }
                    else
                    {
                        this.Status().Save(ExecutionStatus.Error);
                    }
                    this.SendFinalNotifications();
                }
            }
            catch (Exception ex3)
            {
                Logger.Error(LocalizedStrings.Messages.aj(), ex3);
            }
            this.LogFinalStatistics();
            return false;
        }
        finally
        {
            // Disposing the timer stops the periodic saves. OnRunCompleted runs on every exit
            // path, including the early false returns.
            if (this.statusTimer != null)
            {
                this.statusTimer.Dispose();
            }
            this.OnRunCompleted();
        }
    }
    
    protected virtual void OnRunCompleted()
    {
    }
    
    protected virtual BaseError CreateError(Exception exception)
    {
        // Missing accounts and invalid plan signatures get their own error types; everything else,
        // including settings signature failures, becomes a GeneralError with the exception
        // message.
        if (exception is AccountNotDefinedException)
        {
            return new AccountNotDefinedError();
        }
        if (exception is SignatureDoesNotMatchException && this.invalidPlanSignature)
        {
            return new InvalidSigantureError(exception.Message);
        }
        return new GeneralError(exception.Message);
    }
    
    public virtual void Dispose()
    {
        // Tears down what the run set up: shares, request timing, the error reporter, sleep
        // prevention, copied settings files, the save-in-cloud mutex and the progress handler from
        // InitializeRun. A failing sleep preventer is logged and does not stop the rest. Request
        // counts are logged first when LogRequestsOnExit is set.
        EngineSettings.Instance.DisconnectAllShares();
        RequestTiming.Clear();
        ErrorReporter.b();
        if (this.SleepPreventer != null)
        {
            try
            {
                this.SleepPreventer.Dispose();
            }
            catch
            {
                Logger.Error(LocalizedStrings.Messages.aK());
            }
        }
        if (EngineSettings.Instance.LogRequestsOnExit)
        {
            var dictionary = RequestLog.GetInstance().GetCounts();
            foreach (var keyValuePair in dictionary)
            {
                Logger.Info(LocalizedStrings.Messages.ak(), keyValuePair.Key, keyValuePair.Value.Count,
                              keyValuePair.Value.FailedCount);
            }
        }
        SettingsFileCopies.DeleteCopies();
        this.ReleaseSaveInCloudMutex();
        HistoryDatabaseUtil.a(new EventHandler<ProgressArgs>(this.OnProgress));
    }
    
    protected void OnItemDeleted(object sender, ProgressEventArgs args)
    {
        // Only items that DeletedItemLog selects are logged and counted.
        if (DeletedItemLog.ShouldLog(args.GetItem()))
        {
            this.LogDeletedItem(args.GetItem());
        }
    }
    
    protected void LogFinalStatistics()
    {
        try
        {
            // Processor time and peak paged memory stay zero when the process cannot be read, and
            // the statistics are still written. Elapsed time is measured from StartTime in UTC.
            var processorTime = new TimeSpan(0L);
            long peakMemory = 0L;
            try
            {
                var currentProcess = Process.GetCurrentProcess();
                processorTime = currentProcess.TotalProcessorTime;
                peakMemory = currentProcess.PeakPagedMemorySize64;
            }
            catch (Exception ex)
            {
                Logger.Error(LocalizedStrings.Messages.aL(), ex);
            }
            if (this.Plan() != null)
            {
                ErrorReporter.A(this.Plan().ID, this.Status(), processorTime, peakMemory, this.Plan().Name);
            }
            Logger.Info(LocalizedStrings.Messages.al(), SizeFormatter.a(DateTime.UtcNow.Subtract(this.StartTime)),
                          SizeFormatter.Format(peakMemory), SizeFormatter.a(processorTime), RequestTiming.GetRequestCount(),
                          RequestTiming.GetTotalTime(), BandwidthMonitor.A());
            Logger.Info(LocalizedStrings.Messages.aM(), EngineSettings.ProductName,
                          FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion);
            
            ExecutionCleanup.A().D();
        }
        catch (Exception ex2)
        {
            Logger.Error(LocalizedStrings.Messages.am(), ex2);
        }
        // Request entries are sorted by average time, slowest first.
        if (EngineSettings.Instance.LogRequestsOnExit)
        {
            var list = RequestTiming.GetEntries();
            list.Sort(CompareByAverageDescending);
            // The top-five list is printed only when there are more than five entries and the
            // slowest averages over one second, and each of the first five is printed only when it
            // exceeds one second. Example: averages 3.0, 2.5, 0.8, 0.5, 0.2 and 0.1 print two
            // lines. The sum of all averages is logged whenever more than five entries exist.
            if (list.Count > 5)
            {
                if (list[0].GetAverageSeconds() > 1.0)
                {
                    Logger.Info(LocalizedStrings.Messages.aN(), new object[0]);
                    for (var i = 0; i < 5; i++)
                    {
                        if (list[i].GetAverageSeconds() > 1.0)
                        {
                            Logger.Info(LocalizedStrings.Messages.an(), new object[]
                                          {
                                              list[i].Name,
                                              list[i].GetCount(), list[i].GetAverageSeconds()
                                          });
                        }
                    }
                }
                Logger.Info(LocalizedStrings.Messages.aO(), new object[]
                              {
                                  list.Sum(GetAverageSeconds)
                              });
            }
        }
    }
    
    protected void SaveFinalStatus()
    {
        // Resolves with logging on, then saves the error and the mode together so the saved status
        // matches the final result.
        BaseError error;
        var executionStatus = this.ResolveFinalStatus(true, out error);
        this.Status().Error = error;
        this.Status().Save(executionStatus);
    }
    
    private ExecutionStatus GetFinalStatus(bool log)
    {
        BaseError error;
        return this.ResolveFinalStatus(log, out error);
    }
    
    /// <summary>
    /// Order sets precedence: schedule interruption, manual interruption, a service host error, a
    /// terminating pre-action failure, a fatal exception, a non-terminating pre-action failure, a
    /// post-action failure, then a free-space warning. The first that applies wins, and Completed
    /// is left when none does.
    /// </summary>
    protected virtual ExecutionStatus ResolveFinalStatus(bool log, out BaseError error)
    {
        error = null;
        if (this.ResolveScheduleStatus(log, out error) == ExecutionStatus.InterruptedBySchedule)
        {
            return ExecutionStatus.InterruptedBySchedule;
        }
        if (this.InterruptedReason == EngineInterruptedReason.Manual)
        {
            if (log)
            {
                Logger.Warn(LocalizedStrings.Messages.ao());
            }
            return ExecutionStatus.Interrupted;
        }
        // When BackupServiceHost.GetInstance().c() returns an error, that error becomes the result
        // and the status is Error.
        if (BackupServiceHost.GetInstance().c() != null)
        {
            if (log)
            {
                Logger.Error(LocalizedStrings.Messages.aP(), BackupServiceHost.GetInstance().c().Message);
            }
            error = BackupServiceHost.GetInstance().c();
            if (log && BackupServiceHost.GetInstance().C())
            {
                Logger.Error(LocalizedStrings.Messages.ap());
            }
            return ExecutionStatus.Error;
        }
        if (this.InterruptedReason == EngineInterruptedReason.PreActionFailed)
        {
            if (log)
            {
                Logger.Error(LocalizedStrings.Messages.aQ());
            }
            // The pre-action's own error message becomes the status error, marked as an expected
            // error.
            error = new ExpectedError(this.Plan().Actions.Pre.ErrorMessage);
            return ExecutionStatus.Error;
        }
        if (this.FatalException != null)
        {
            if (log)
            {
                Logger.Error(LocalizedStrings.Messages.aq(), this.FatalException);
            }
            error = new GeneralError(string.Format(Resources.errorOccurred, this.FatalException.Message));
            return ExecutionStatus.Error;
        }
        if (this.Plan().Actions != null && this.Plan().Actions.Pre != null && this.Plan().Actions.Pre.Executed && this.Plan().Actions.Pre.Failed &&
            !this.Plan().Actions.Pre.TerminateOnFailure)
        {
            error = new ExpectedError(this.Plan().Actions.Pre.ErrorMessage);
            return ExecutionStatus.Warning;
        }
        if (this.Plan().Actions != null && this.Plan().Actions.Post != null && this.Plan().Actions.Post.Executed &&
            this.Plan().Actions.Post.Failed)
        {
            error = new ExpectedError(this.Plan().Actions.Post.ErrorMessage);
            return ExecutionStatus.Warning;
        }
        if ((error = this.GetFreeSpaceWarning(log)) != null)
        {
            return ExecutionStatus.Warning;
        }
        return ExecutionStatus.Completed;
    }
    
    protected ExecutionStatus ResolveScheduleStatus(bool log, out BaseError error)
    {
        error = null;
        // Only a schedule interruption yields a result here; the error message includes the
        // stop-after span from the plan for the current run context.
        if (this.InterruptedReason == EngineInterruptedReason.Schedule)
        {
            if (log)
            {
                Logger.Warn(LocalizedStrings.Messages.aR());
            }
            var timeSpan = this.Plan().GetStopAfter(this.GetRunContext());
            error =
                new
                    ExpectedError(string.Format(Resources.planStatusDescription_InterruptedByStopAfter,
                                                        timeSpan));
            return ExecutionStatus.InterruptedBySchedule;
        }
        return ExecutionStatus.Completed;
    }
    
    private BaseError GetFreeSpaceWarning(bool log)
    {
        // Only backup plans are checked. The check runs once per instance and its result is kept,
        // so later calls, including the logged one from SaveFinalStatus, return the same warning.
        if (!(this.Plan() is BaseBackupPlan))
        {
            return null;
        }
        if (this.spaceWarningChecked)
        {
            return this.spaceWarning;
        }
        this.spaceWarningChecked = true;
        var outOfSpaceWarningsOnBackup = EngineSettings.Instance.OutOfSpaceWarningsOnBackup;
        if (outOfSpaceWarningsOnBackup == null || !outOfSpaceWarningsOnBackup.Enabled)
        {
            return null;
        }
        try
        {
            // File system accounts are checked first, skipping paths listed as excluded and
            // connecting each share before checking it; then every fixed drive is checked. The
            // first warning found is returned.
            var enumerable = EngineSettings.Instance.Accounts.Where(diskIfFixedCondition);
            foreach (var account in enumerable)
            {
                var fileSystemConnection = (FileSystemConnection)account;
                var pathForShareConnect = fileSystemConnection.PathForShareConnect;
                if (outOfSpaceWarningsOnBackup.Excluded == null ||
                    !outOfSpaceWarningsOnBackup.Excluded.Contains(pathForShareConnect))
                {
                    EngineSettings.Instance.FindShareAndConnect(pathForShareConnect);
                    this.spaceWarning = CheckDriveSpace(pathForShareConnect, outOfSpaceWarningsOnBackup);
                    if (this.spaceWarning != null)
                    {
                        return this.spaceWarning;
                    }
                }
            }
            foreach (var driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.DriveType == DriveType.Fixed)
                {
                    this.spaceWarning = CheckDriveSpace(driveInfo.Name, outOfSpaceWarningsOnBackup);
                    if (this.spaceWarning != null)
                    {
                        return this.spaceWarning;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (log)
            {
                Logger.Error(ex);
            }
            this.spaceWarning = new GeneralError(ex.Message);
        }
        return null;
    }

    private static BaseError CheckDriveSpace(string path, OutOfSpaceWarnings warnings)
    {
        BaseError error = null;
        DriveSpace.ByteCount free, total, other;
        if (DriveSpace.TryGetSpace(path, out free, out total, out other))
        {
            // Free space as a rounded percentage: 20 GB free of 200 GB gives 10, and a threshold
            // of 10 or more then warns, since the comparison includes equality. When the space
            // cannot be read, no warning is raised.
            int freePercent = checked((int)Math.Round(100d * free.Value / total.Value));
            if (warnings.Threshold >= freePercent)
            {
                error = new ExpectedError(string.Format(LocalizedStrings.Messages.ar(), path));
            }
        }
        return error;
    }
    
    protected bool IsInstantNotificationDue()
    {
        // Due only when strictly more than the configured interval has passed since the last
        // notification; being due is logged as a warning.
        if (DateTime.Now.Subtract(this.GetLastNotificationTime()) > EngineSettings.Instance.InstantBackupNotificationInterval)
        {
            Logger.Warn(LocalizedStrings.Messages.aS(), new object[0]);
            return true;
        }
        return false;
    }
    
    protected ProcessingArgs CreateTransfer(HistoryDatabase database, bool trackDeleteProgress)
    {
        // The processor is stored so Interrupt and WaitForTransfer can reach it, and every handler
        // here feeds the shared status. OnDeleteProgress is attached only when trackDeleteProgress
        // is true, after the handler that counts deleted items.
        ProcessingArgs transfer = this.processor = new ProcessingArgs(database);
        transfer.B(new EventHandler(this.OnTransferPaused));
        transfer.C(new EventHandler(this.OnTransferResumed));
        transfer.A(new EventHandler<FileProcessingEventArgs>(this.OnFileProcessing));
        transfer.D(new EventHandler(this.OnTransferCompleted));
        transfer.A(new EventHandler<ProgressEventArgs>(this.OnItemDeleted));
        transfer.bGg += new EventHandler(this.OnPauseCheckpoint);
        transfer.A(new EventHandler<DeleteProgressEventArgs>(this.OnItemsDeleted));
        if (trackDeleteProgress)
        {
            transfer.A(new EventHandler<DeleteProgressEventArgs>(this.OnDeleteProgress));
        }
        return transfer;
    }
    
    private void OnTransferPaused(object sender, EventArgs args)
    {
        // Both pause and resume confirmations clear the pending flag, which lets OnPlanFlagChanged
        // accept the next pause or resume request.
        this.Status().PauseResumeInProgress = false;
        this.Status().SaveAlways();
    }
    
    private void OnTransferResumed(object sender, EventArgs args)
    {
        this.Status().PauseResumeInProgress = false;
        this.Status().SaveAlways();
    }
    
    private void OnFileProcessing(object sender, FileProcessingEventArgs args)
    {
        // The last processed path is saved with each file so status readers see current progress.
        this.Status().LastFile = args.GetPath();
        this.Status().Save();
    }
    
    private void OnItemsDeleted(object sender, DeleteProgressEventArgs args)
    {
        try
        {
            // An event carries either a batch of deleted items or a single item; each item is
            // reported and counted. Errors are logged so one bad event does not stop the transfer.
            var batch = args.A() as DeletedItemBatch;
            if (batch != null)
            {
                foreach (BackupItem item in batch.GetItems())
                {
                    this.LogDeletedItem(item);
                }
            }
            else
            {
                this.LogDeletedItem(args.A());
            }
        }
        catch (Exception ex)
        {
            Logger.Error(LocalizedStrings.Messages.@as(), ex);
        }
    }
    
    private void LogDeletedItem(BackupItem item)
    {
        // Each deleted item adds an operation report and raises the status's deleted count by one.
        ErrorReporter.Add(new OperationReport(item));
        if (this.Status() != null)
        {
            this.Status().DeletedFileCount += 1;
        }
    }
    
    protected virtual void OnDeleteProgress(object sender, DeleteProgressEventArgs args)
    {
        if (this.Status() == null)
        {
            return;
        }
        // Deletion fills the progress range from 85 to 99. With a known total: 50 of 200 deleted
        // gives 85 + 700/200 = 85 + 3 = 88 in integer math. Without a total, 10 deleted gives 85 +
        // (int)ln(30) = 85 + 3 = 88. Any higher value is clamped to 99.
        var deletedFileCount = this.Status().DeletedFileCount;
        var progress = 85;
        if (this.Status().FilesToDeleteCount > 0)
        {
            progress += 14 * deletedFileCount / this.Status().FilesToDeleteCount;
        }
        else if (deletedFileCount > 0)
        {
            progress += (int)Math.Log(3 * deletedFileCount);
        }
        if (progress > 99)
        {
            progress = 99;
        }
        this.Status().Progress = progress;
        this.Status().Save();
    }
    
    private void OnTransferCompleted(object sender, EventArgs args)
    {
        // Only the processor this runner created is cleared; a completion from any other sender is
        // logged as a warning.
        if (this.processor == sender)
        {
            this.processor = null;
            return;
        }
        Logger.Warn(LocalizedStrings.Messages.aT());
    }
    
    protected void WaitForTransfer()
    {
        // Polls every 500 milliseconds while the processor reports activity, and keeps calling
        // processor.d() on each pass once the run is interrupted. The error history is flushed
        // after the loop ends.
        while (this.processor.A())
        {
            if (this.InterruptedReason != EngineInterruptedReason.None)
            {
                this.processor.d();
            }
            Thread.Sleep(500);
        }
        ErrorReporter.FlushHistory();
    }
    
    protected EventLogEntryType GetEventLogType()
    {
        return GetEventLogEntryType(this.Status());
    }
    
    protected static EventLogEntryType GetEventLogEntryType(PlanStatus planStatus)
    {
        // Completed and unknown modes are written as information, Warning and Error as errors, and
        // the three interrupted modes as warnings.
        switch (planStatus.Mode)
        {
            case ExecutionStatus.Completed:
                return EventLogEntryType.Information;
            case ExecutionStatus.Warning:
            case ExecutionStatus.Error:
                return EventLogEntryType.Error;
            case ExecutionStatus.Interrupted:
            case ExecutionStatus.InterruptedBySchedule:
            case ExecutionStatus.WaitingForEnoughSpaceInterrupted:
                return EventLogEntryType.Warning;
            default:
                return EventLogEntryType.Information;
        }
    }
    
    protected bool ShouldSavePlanInCloud()
    {
        // Saving in the cloud needs the plan option and no other run holding the mutex for this
        // connection.
        return !this.IsSaveInCloudBlocked && this.CurrentPlan.SavePlanInCloud;
    }
    
    private string GetSaveInCloudMutexName()
    {
        // The mutex name includes the connection ID, so runs on different connections do not block
        // each other.
        return string.Format(LocalizedStrings.Messages.at(), LocalizedStrings.Messages.aU(),
                                  this.Connection() == null ? string.Empty : this.Connection().ID.ToString());
    }
    
    private void AcquireSaveInCloudMutex()
    {
        // If another holder has the mutex, this run is marked blocked and does not wait; otherwise
        // it takes the mutex and records ownership so Dispose releases it.
        if (this.CurrentPlan.SavePlanInCloud)
        {
            var text = this.GetSaveInCloudMutexName();
            if (MutexHelper.IsLocked(text))
            {
                Logger.Warn(LocalizedStrings.Messages.au(),
                              this.Connection() == null ? string.Empty : this.Connection().DisplayName);
                this.IsSaveInCloudBlocked = true;
                return;
            }
            MutexHelper.B(text);
            this.IsSaveInCloudOwned = true;
        }
    }
    
    private void ReleaseSaveInCloudMutex()
    {
        // Only an owned mutex is released; failures are logged and ownership stays set.
        if (this.IsSaveInCloudOwned)
        {
            try
            {
                MutexHelper.b(this.GetSaveInCloudMutexName());
                this.IsSaveInCloudOwned = false;
            }
            catch (Exception ex)
            {
                Logger.Error(LocalizedStrings.Messages.aV(), ex);
            }
        }
    }
    
    protected internal void SaveSettingsFiles(BackupFileUploader uploader)
    {
        // The plan settings copy goes up first, then the engine settings copy when one was made,
        // then the UI settings file when it exists on disk.
        var text = SettingsFileCopies.CopyPlanSettings(this.Plan(), true);
        uploader.A(text, LicenseValidator.A(this.Plan()));
        var array = SettingsFileCopies.CopyEngineSettings(new List<Guid>());
        if (array != null)
        {
            uploader.A(array, EngineSettings.FileName);
        }
        if (DiskFileManager.C(EngineSettings.UISettings))
        {
            uploader.A(EngineSettings.UISettings, EngineSettings.UISettings);
        }
    }
    
    private void OnStatusTimer(object state)
    {
        var lockTaken = false;
        try
        {
            // The timer object doubles as the lock, and TryEnter skips a tick while the previous
            // save is still running, so saves never overlap. A failing save is logged as a warning
            // and the timer keeps firing.
            lockTaken = Monitor.TryEnter(this.statusTimer);
            if (lockTaken)
            {
                this.status.Save();
            }
        }
        catch (Exception ex)
        {
            Logger.Warn(ex.Message, ex);
        }
        finally
        {
            if (lockTaken)
            {
                Monitor.Exit(this.statusTimer);
            }
        }
    }

    private static bool engineConnLocalHDDCondition(BaseConnection c)
    {
        return c is FileSystemConnection;
    }
    private static bool engineConnGlacierCondition(BaseConnection c)
    {
        return c is GlacierConnection;
    }
    /// <summary>
    /// Matches every connection that is neither a file system nor a Glacier connection, the
    /// complement of the two conditions above.
    /// </summary>
    private static bool engineConnOtherCondition(BaseConnection c)
    {
        return !(c is FileSystemConnection || c is GlacierConnection);
    }
    private static int CompareByAverageDescending(RequestStatistics c1, RequestStatistics c2)
    {
        // Arguments are swapped in the comparison so the sort puts the largest average first.
        return c2.GetAverageSeconds().CompareTo(c1.GetAverageSeconds());
    }
    private static double GetAverageSeconds(RequestStatistics c)
    {
        return c.GetAverageSeconds();
    }
    /// <summary>
    /// Selects file system accounts for the free-space check.
    /// </summary>
    private static bool diskIfFixedCondition(BaseConnection c)
    {
        return c is FileSystemConnection;
    }

    private void OnPauseCheckpoint(object sender, EventArgs args)
    {
        // Called from the transfer's checkpoint event, so transfer threads block here while the
        // run is paused.
        this.WaitIfPaused(LocalizedStrings.Messages.av());
    }
    
    private const string SaveInCloudMutexKey = "SaveInCloudMutex";
    
    protected readonly BasePlan CurrentPlan;

    /// <summary>
    /// Null until PrepareBackup creates it, and it stays null for restore-only connections.
    /// </summary>
    protected HistoryDatabase History;

    protected HistoryComparer Transfer;

    protected BaseConnection PlanConnection;

    /// <summary>
    /// None until Interrupt, a failed pre-action or a failed signature check sets it; Run and the
    /// actions skip work once it is set.
    /// </summary>
    protected EngineInterruptedReason InterruptedReason;

    protected Exception FatalException;

    protected SleepBlocker SleepPreventer;

    protected SpaceLimitType SpaceLimitType;

    protected bool IsLocalLimited;

    protected bool IsHybridLimited;

    protected long HybridRestoreAvailable;

    protected long RestoreAvailableLocal;

    /// <summary>
    /// Set by CreateTransfer and cleared by OnTransferCompleted for the same sender.
    /// </summary>
    private ProcessingArgs processor;

    protected StorageLimits Limits;

    protected StorageLimits HybridLimits;

    /// <summary>
    /// Null until SetStatus is called; Status() reads it without a null check.
    /// </summary>
    private PlanStatus status;
    
    private Timer statusTimer;
    
    protected DateTime StartTime = DateTime.UtcNow;
    
    /// <summary>
    /// long.MaxValue means no limit; PrepareBackup lowers it from account, cost or license limits.
    /// </summary>
    protected long SpaceAvailable = long.MaxValue;

    protected long HybridSpaceAvailable = long.MaxValue;

    protected long RestoreAvailable = long.MaxValue;

    protected readonly RunCancelToken CancelToken = new RunCancelToken();

    protected string UserEmailValue = string.Empty;

    protected string PrefixName = string.Empty;

    protected Guid SessionId = Guid.NewGuid();
    
    /// <summary>
    /// Starts signaled, so workers run until the first pause request clears it.
    /// </summary>
    private readonly ManualResetEvent pauseEvent = new ManualResetEvent(true);
    
    private EventHandler pausedHandlers;
    
    private EventHandler resumedHandlers;

    protected readonly Notification2 Notification;

    /// <summary>
    /// Set at the end of the first Interrupt; later calls return early.
    /// </summary>
    protected bool IsInterrupted;

    /// <summary>
    /// Serializes Interrupt so only one thread performs the interruption.
    /// </summary>
    protected object StatusLock = new object();
    
    private bool invalidPlanSignature;
    
    private BaseError spaceWarning;
    
    /// <summary>
    /// Set once the free-space check has run; spaceWarning then holds its result.
    /// </summary>
    private bool spaceWarningChecked;
    
    /// <summary>
    /// Set when another holder has the save-in-cloud mutex; ShouldSavePlanInCloud then returns
    /// false.
    /// </summary>
    public bool IsSaveInCloudBlocked;
    
    public bool IsSaveInCloudOwned;
    
    private bool isPaused;
    
    private DateTime lastNotificationTime;
    
    private bool startDeferred;
    
    private StartOptions runContext;
    
    private bool licenseBypassed;
}
