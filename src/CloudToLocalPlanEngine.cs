/*
 * Runs a cloud-to-local plan on top of BaseBackupTask, adding a source-connection check, an
 * archive-aware error tracker and a status poll for S3 and Glacier sources. The constructor
 * resolves the source connection and may start a 10-second timer whose callback asks UploadManager
 * for the next restore check time and shows it in the status description. InitializeRun turns off
 * parallel download for compressed or encrypted plans, RunBackupWork sets the decryption password
 * and requires a source connection, and CreateScanner builds the CloudFileProcessor that does the
 * transfer. Errors pass through ArchiveErrorCounter, whose counts ResolveFinalStatus turns into
 * warnings, and OnRunCompleted stops the timer.
 */
using System;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using System.Threading;
using TorbeRo.Client.Exceptions;
using TorbeRo.Base.Encryption;
using TorbeRo.S3Client.Exceptions;
using OperationStatus = TorbeRo.Backup.Engine.Cloud.Operation.OperationStatus;

/// <summary>
/// Engine for the cloud to local plan
/// </summary>
internal class CloudToLocalPlanEngine : BaseBackupTask
{
    /// <summary>
    /// Takes two error kinds away from the base tracker: invalid-key errors, and PreparingRequired
    /// or RetrievalRateLimitExceeded errors, are only counted here, so they never reach the base
    /// FailedCount or ErrorsByType.
    /// </summary>
    private class ArchiveErrorCounter : EngineErrorTracker
    {
        #region private members

        private int _invalidKeyCount;
        private int _restoresRequired;

        #endregion

        #region counters

        /// <summary>
        /// Code typed as EngineErrorTracker does not see these counts, so callers must cast to read
        /// them.
        /// </summary>
        public int InvalidKeyCount
        {
            get
            {
                return _invalidKeyCount;
            }
            private set
            {
                _invalidKeyCount = value;
            }
        }

        public int RestoreRequiredCount
        {
            get
            {
                return _restoresRequired;
            }
            private set
            {
                _restoresRequired = value;
            }
        }

        /// <summary>
        /// Only operations with error status and a non-null error of one of the three exception
        /// types are intercepted; every other result, including an error status with no error
        /// object, goes to the base handling.
        /// </summary>
        public override void HandleOperationResult(BackupItem in_operation, EngineInterruptedReason in_reason)
        {
            if (in_operation.GetStatus() == OperationStatus.error)
            {
                if (in_operation.GetError() != null)
                {
                    if (in_operation.GetError() is InvalidKeyException)
                    {
                        // checked makes a count past int.MaxValue throw OverflowException instead
                        // of wrapping to a negative number.
                        checked
                        {
                            InvalidKeyCount = InvalidKeyCount + 1;
                        }
                    }
                    else if (in_operation.GetError() is PreparingRequiredException || in_operation.GetError() is RetrievalRateLimitExceededException)
                    {
                        // Both exception types share one counter, so ResolveFinalStatus reports
                        // them with the same warning.
                        checked
                        {
                            RestoreRequiredCount = RestoreRequiredCount + 1;
                        }
                    }
                    else
                    {
                        base.HandleOperationResult(in_operation, in_reason);
                    }
                }
                else
                {
                    base.HandleOperationResult(in_operation, in_reason);
                }
            }
            else
            {
                base.HandleOperationResult(in_operation, in_reason);
            }
        }

        #endregion
    }

    private readonly BaseCloudBackupPlan _cloud2LocalPlan;
    /// <summary>
    /// May be null when no account has the plan's SourceConnectionID; then no timer starts and
    /// RunBackupWork throws before any work.
    /// </summary>
    private readonly BaseConnection _sourceConnection;

    /// <summary>
    /// Set to null once the timer is stopped, either after a callback failure or at run completion,
    /// so it is disposed at most once.
    /// </summary>
    private Timer _nextCheckTimer;
    /// <summary>
    /// DateTime.MaxValue means no next check time is known and no check message is showing.
    /// </summary>
    private DateTime _nextCheckTime = DateTime.MaxValue;

    public CloudToLocalPlanEngine(BaseCloudBackupPlan plan)
        : base(plan)
    {
        _cloud2LocalPlan = plan;
        _sourceConnection = EngineSettings.Instance.GetAccountByID(_cloud2LocalPlan.SourceConnectionID);
        // Only these connection types get the poll timer; it first fires after 10 seconds and then
        // every 10 seconds until the run ends (OnRunCompleted).
        if (_sourceConnection is S3Connection || _sourceConnection is GlacierConnection)
        {
            _nextCheckTimer = new Timer(_onNextCheckTimerCallback, null, 10000, 10000);
        }
    }

    /// <summary>
    /// First clears an expired message: once the stored time has passed, the description is emptied
    /// and the time reset to MaxValue. Then, while a check time is pending or nothing is
    /// transferring (Speed is 0), it asks UploadManager again and shows the message if one comes
    /// back. Example: Speed 0 and a time T returned, so the message shows; on the first tick after
    /// T it is cleared and, if Speed is still 0, asked for again.
    /// </summary>
    private void _onNextCheckTimerCallback(object state)
    {
        try
        {
            if (DateTime.UtcNow > _nextCheckTime)
            {
                Status().Description = string.Empty;
                _nextCheckTime = DateTime.MaxValue;
            }

            // UploadManager is only asked when the left side holds, because && stops evaluating at
            // a false operand.
            if ((_nextCheckTime < DateTime.MaxValue || Status().Speed == 0) 
                && UploadManager.TryGetNextCheckTime(out _nextCheckTime))
            {
                Status().Description = string.Format(Resources.strNextRestoreStatusCheck);
                Status().Save();
            }
        }
        catch (Exception ex)
        {
            Logger.Error((object)LocalizedStrings.Messages.EB(), ex);
            // Any failure stops the timer for the rest of the run so the same error is not logged
            // every 10 seconds. The field is taken once, so overlapping callbacks dispose it once.
            Interlocked.Exchange(ref _nextCheckTimer, null)?.Dispose();
            Status().Description = string.Empty;
        }
    }


    #region override members

    /// <summary>
    /// A failure to send the start notification is logged and swallowed, so it does not stop the
    /// run from starting.
    /// </summary>
    protected override void OnBeforeRun()
    {
        if (ErrorPolicy.b())
        {
            try
            {
                ((BackupRunner2)this).NotifyPlanStarted();
            }
            catch (Exception e)
            {
                Logger.Error((object)LocalizedStrings.Messages.u(), e);
            }
        }
    }

    protected override void RunBackupWork()
    {
        // The plan's password is written into the shared advanced options before the base work
        // runs; a null or empty password leaves the existing setting as it is.
        if (!string.IsNullOrEmpty(_cloud2LocalPlan.DecryptionPassword))
        {
            AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword =
                _cloud2LocalPlan.DecryptionPassword;
        }

        // The run stops here with an exception when the source account lookup found nothing.
        if (_sourceConnection == null)
        {
            throw new Exception(Resources.errorCloud2LocalPlanEngine_SourceConnectionDoesNotExist);
        }

        base.RunBackupWork();
    }

    /// <summary>
    /// Builds the BackupEngine and wraps it in a CloudFileProcessor for the plan's source account,
    /// and subscribes to OptimizationComplete so the run gets a pause point after optimization.
    /// </summary>
    protected override BackupFileUploader CreateScanner()
    {
        BackupEngine backupEngine = new BackupEngine(_cloud2LocalPlan, Transfer, Plan.ID, CancelToken);
        BackupFileUploader copyExecutionProcessor = new CloudFileProcessor(
            EngineSettings.Instance.GetAccountByID(_cloud2LocalPlan.SourceConnectionID), _cloud2LocalPlan,
            Transfer, backupEngine, Plan.ID, CancelToken, Status());
        copyExecutionProcessor.OptimizationComplete += copyExecutionProcessor_OptimizationComplete;
        return copyExecutionProcessor;
    }

    /// <summary>
    /// Invalid-key files win over restore-required files: with 3 invalid-key and 5 restore-required
    /// files, only the encrypted-files warning is returned, logging the count 3. When both counts
    /// are 0 the base decides. catchErrors only controls whether the count is logged; the warning
    /// status and error are returned either way.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool catchErrors, out BaseError out_error)
    {
        // The cast holds because CreateErrorTracker always returns an ArchiveErrorCounter.
        ArchiveErrorCounter counter = (ArchiveErrorCounter)EnsureErrorTracker();
        int invalidKeyFileCount = counter.InvalidKeyCount; 
        int restoreRequiredFileCount = counter.RestoreRequiredCount;
        
        if (invalidKeyFileCount > 0)
        {
            if (catchErrors)
            {
                Logger.Warn(LocalizedStrings.Messages.Eb(), invalidKeyFileCount);
            }
            out_error = new GeneralError(Resources.strWarningSomeFilesAreEncryptedOnStorage);
            return ExecutionStatus.Warning;
        }
        else if (restoreRequiredFileCount > 0)
        {
            if (catchErrors)
            {
                Logger.Warn(LocalizedStrings.Messages.EC(), restoreRequiredFileCount);
            }
            out_error = new GeneralError(Resources.strWarningSomeFilesAreInGlacier);
            return ExecutionStatus.Warning;
        }
        else
        {
            return base.ResolveFinalStatus(catchErrors, out out_error);
        }
    }

    /// <summary>
    /// Supplying the subclass here is what puts the archive counters in place of the plain tracker.
    /// </summary>
    protected override EngineErrorTracker CreateErrorTracker()
    {
        return new ArchiveErrorCounter();
    }

    protected override bool IsNotificationAllowed
    {
        get { return true; }
    }

    /// <summary>
    /// When the plan compresses or encrypts, parallel download is switched off on the plan
    /// connection before base.InitializeRun, so the base setup already runs with it off.
    /// </summary>
    protected override void InitializeRun()
    {
        if (_cloud2LocalPlan.UseCompression || _cloud2LocalPlan.UseEncryption)
        {
            EnsureConnection();
            PlanConnection.UseParallelDownload = false;
        }

        base.InitializeRun();
    }

    protected override void OnRunCompleted()
    {
        // The poll timer stops with the run, as the base stops its status timer.
        Interlocked.Exchange(ref _nextCheckTimer, null)?.Dispose();
        base.OnRunCompleted();
    }

    /// <summary>
    /// Called when the processor reports optimization complete, giving the run a point at which a
    /// pause takes effect.
    /// </summary>
    private void copyExecutionProcessor_OptimizationComplete(object in_sender, EventArgs in_event)
    {
        WaitIfPaused(LocalizedStrings.Messages.Ec());
    }

    #endregion
}
