/*
 * Runs a restore plan against cloud storage on top of the shared backup runner, replacing its
 * setup, cancellation, error mapping and final-status rules with restore-specific ones. The
 * constructor creates a restore status, InitializeRun applies plan options to the connection and
 * checks the enterprise quota, and PrepareBackup chooses how the stored file list is read. One
 * BlockLevelUploader is created lazily by EnsureRunner and shared by Interrupt, Dispose and
 * ResolveFinalStatus, which reads its error counts to decide the outcome. Wrong-decryption-key and
 * NTFS resize failures are mapped to dedicated error types both there and in CreateError.
 */
using System;
using System.Linq;
using TorbeRo.AzureClient.Options;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.WebService;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Base;
using TorbeRo.Base.Encryption;
using TorbeRo.Client.SG.MBS;
using TorbeRo.S3Client.Data;

abstract class CloudRestoreEngine : BackupRunner2
{
    protected readonly CancellationState CancelSource = new CancelableHandle();
    protected readonly BaseRestorePlan CurrentRestorePlan;
    /// <summary>
    /// Null until EnsureRunner first runs. Every reader checks for null, so a run that never
    /// reached the restore step leaves the outcome to the base class.
    /// </summary>
    protected BlockLevelUploader Runner;

    #region Constructor

    protected CloudRestoreEngine(BaseRestorePlan plan)
        : base(plan)
    {
        CurrentRestorePlan = plan;
        SetStatus(new CopyStatus(plan.ID));
        Status().SetEngineMode();
        Status().Save(ExecutionStatus.Initializing);
    }

    protected override void InitializeRun()
    {
        base.InitializeRun();
        // The password goes into the key store only when encryption and SyncBeforeRun are both
        // set.
        if (CurrentRestorePlan.UseEncryption && CurrentRestorePlan.SyncBeforeRun)
            EncryptionKeyStore.SetPassword(CurrentRestorePlan.EncryptionPassword);

        PlanConnection.SetRestoreOptions(CurrentRestorePlan.LimitRestore, CurrentRestorePlan.GlacierRestoreTier);
        AzureOptions.Instance.RehydratePriority = CurrentRestorePlan.RehydratePriority;
        // The run fails only when usage exceeds the limit by more than 10%. For example, a 100 GB
        // limit still allows up to 110 GB used. NotifyPlanStarted is called before throwing so the
        // failed run is still reported as started.
        if (EnvironmentInfo.IsEnterpriseEdition && PlanConnection is SGConnection &&
            Limits.RestoreLimit * 1.1d < Limits.RestoreUsed)
        {
            NotifyPlanStarted();
            throw new Exception(
                string.Format(
                    Resources.strRestoreQuotaLimitExceeded,
                    SizeFormatter.CalcSize(Limits.RestoreLimit)));
        }
    }

    #endregion

    #region Cancel

    internal override void Interrupt(EngineInterruptedReason reason)
    {
        lock (StatusLock)
        {
            // Together with the lock, this check makes repeated interrupts do nothing, so the
            // cancel source and the runner are cancelled once.
            if (IsInterrupted)
            {
                return;
            }
            base.Interrupt(reason);
            CancelSource.Cancel();
            if (Runner != null)
                Runner.Cancel();
        }
    }

    #endregion

    #region Dispose

    public override void Dispose()
    {
        if (Runner != null)
            Runner.Dispose();
        base.Dispose();

        // This runs after the base dispose. A plan marked ClearStatus that ended Stopped is then
        // removed through LicenseValidator.
        if (CurrentRestorePlan.DeletePlan == DeletePlan.ClearStatus && Status().Mode == ExecutionStatus.Stopped)
        {
            Logger.Info(LocalizedStrings.Messages.RestorePlanDeleted());
            LicenseValidator.RemovePlan(CurrentRestorePlan);
        }
    }

    #endregion

    #region Restore

    protected internal BlockLevelUploader EnsureRunner()
    {
        if (Runner == null)
        {
            // The plan ID and connection are fixed at the first call. Later calls return this same
            // instance.
            Runner = new BlockLevelUploader(Plan().ID, Plan().GetActualConnection());

            if (CurrentRestorePlan is RestorePlan)
                Runner.RestoreNTFSPermissions = ((RestorePlan) CurrentRestorePlan).RestoreNTFSPermissions;

            Runner.SetFileAttributesFilter(Status());
            Runner.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;
            // The password is stored both on the runner and in the global advanced options.
            AppHost.Instance.Options.AdvancedOptions.DecryptionPassword = CurrentRestorePlan.EncryptionPassword;
        }
        return Runner;
    }

    #endregion

    #region Statistics

    protected override void LogRunSummary()
    {
        try
        {
            base.LogRunSummary();
            Logger.InfoFormat(LocalizedStrings.Messages.RestoreStatisticsInfo(), Status().TotalScannedFileCount,
                      SizeFormatter.CalcSize(Status().TotalScannedFileSize), Status().TotalUploadedFileCount,
                      SizeFormatter.CalcSize(Status().TotalUploadedFileSize), Status().TotalFailedFileCount);
        }
        catch (Exception e)
        {
            // Failures while gathering statistics are logged and swallowed so the summary cannot
            // change the run's result.
            Logger.Warn(LocalizedStrings.Messages.ShowProcessInfoError(), e);
            //Ignore exceptions  
        }            
    }

    #endregion

    protected override ExecutionStatus ResolveFinalStatus(bool verbose, out BaseError error)
    {
        // Runner errors become CompletedWarnings only when the run was not stopped by the schedule
        // or manually. Those interrupted runs fall through to the checks below instead.
        if (InterruptedReason != EngineInterruptedReason.Schedule && 
            InterruptedReason != EngineInterruptedReason.Manual && 
            Runner != null
            && ( Runner.CompletedWithErrors.Length > 0 || Runner.FailedFilesCount > 0))
        {
            IJob[] jobs = Runner.CompletedWithErrors;
            long errCount = jobs.Length + Runner.FailedFilesCount;
            string errorMessage = null;
            // Exactly one errored job and no failed files uses that job's own description.
            // Otherwise, for example 2 errored jobs plus 3 failed files, the generic message shows
            // 5. An empty description also falls back to the generic text.
            if (errCount == 1 && jobs.Length == 1)
                errorMessage = ((BackupItem)jobs[0]).StatusDescription;
            if (string.IsNullOrEmpty(errorMessage))
                errorMessage = string.Format(Resources.strRestoreError, errCount);

            // The wrong-key check covers both errored and failed jobs. It takes precedence over
            // the NTFS resize error, then the desktop-OS error, then the generic restore error.
            bool invalidDecKey = jobs.Concat(Runner.GetFailedJobs()).Any(HasInvalidPasswordError);

            IJob ntfsError = jobs.FirstOrDefault(x => x != null && ((BackupItem)x).Error is WindowsNTFSResizeException);
            IJob desktopOsError = jobs.FirstOrDefault(x => x != null && ((BackupItem)x).Error is GceDesktopOSNonSupportedException);

            if (invalidDecKey)
                error = new RestoreErrorInvalidPassword( Resources.strInvalidDecryptionPassword + LocalizedStrings.Messages.LineBreak() + errorMessage);
            else if (ntfsError != null)
            {
                WindowsNTFSResizeException exception = (WindowsNTFSResizeException)((BackupItem)ntfsError).Error;
                error = new RestoreErrorNTFSResize(exception.NewSectorCount, exception.MftZoneStart);
            }
            else if (desktopOsError != null)
                error = new GeneralError(((BackupItem)desktopOsError).Error.Message);
            else
                error = new RestoreError(errorMessage);

            if (verbose)
                Logger.Warn(LocalizedStrings.Messages.CompletedWithErrors(), jobs.Length);

            return ExecutionStatus.CompletedWarnings;
        }
        // The remaining checks each return Error, and the first match wins: missing file, then
        // missing restore point, then skipped existing files.
        if (Runner != null && Runner.IsFileToRestoreMissing)
        {
            error = new GeneralError(Resources.strErrorFileDoesNotExistOnStorage);
            return ExecutionStatus.Error;
        }

        if (Runner != null && !string.IsNullOrEmpty(Runner.RestorePointMissingError))
        {
            error = new GeneralError(Runner.RestorePointMissingError);
            return ExecutionStatus.Error;
        }

        if (Runner != null && Runner.ExistingFilesSkipped)
        {
            error = new RestoreErrorExistingFilesSkipped(Status().ExistingFilesSkipCount);
            return ExecutionStatus.Error;
        }

        return base.ResolveFinalStatus(verbose, out error);
    }

    private bool InvalidDecryptionPassword(Exception exception)
    {
        // Either of these exception types is treated as a wrong decryption password.
        return exception is InvalidKeyException || exception is CryptorException;
    }

    protected override BaseError CreateError(Exception ex)
    {
        // Mirrors the wrong-key and NTFS resize mapping in ResolveFinalStatus for exceptions that
        // end the run directly.
        if (InvalidDecryptionPassword(ex))
            return new RestoreErrorInvalidPassword(ex.Message);

        if (ex is WindowsNTFSResizeException)
        {
            WindowsNTFSResizeException exception = (WindowsNTFSResizeException) ex;
            return new RestoreErrorNTFSResize(exception.NewSectorCount, exception.MftZoneStart);
        }
        return base.CreateError(ex);
    }

    #region Implementation

    public override bool IsEnabled
    {
        get { return false; }
    }

    public override PlanTypes GetPlanType
    {
        get { return PlanTypes.Restore; }
    }

    protected override bool HasDeduplication
    {
        get { return false; }
    }

    protected override void PrepareBackup()
    {
        // With UseHistory the base preparation is used unchanged. Otherwise the stored file list
        // is read directly from storage under the restore source prefix.
        if (CurrentRestorePlan.UseHistory)
        {
            base.PrepareBackup();
            return;
        }
        BaseConnection conn = Plan().GetActualConnection();
        // This changes the BackupPath on the connection object that GetActualConnection returns.
        conn.BackupPath = CurrentRestorePlan.RestoreSourcePrefix;
        Transfer = new HistoryComparer(conn, false, true);
        Transfer.IncludeAccountId = true;
        Transfer.IncludeBackupId = true;
        Transfer.IncludeRestore = true;
        Transfer.IncludeDir = true;
        Transfer.IncludeFile = true;
        // The comparer skips items marked deleted and ignores exclusions. It merges periods and
        // also reads backups with smaller IDs, so earlier backups contribute files.
        Transfer.IncludeWithDeletedStatus = false;
        Transfer.IsPeriodUnion = true;
        Transfer.IgnoreExcludedItems = true;
        Transfer.IncludeBackupsWithSmallerID = true;
    }

    protected override bool CheckLicenseAndAccount()
    {
        bool ret = base.CheckLicenseAndAccount();
        if (EnvironmentInfo.IsEnterpriseEdition)
        {
            // On the enterprise edition the account limits override the plan's settings. OneTier
            // only sets LimitRestore, because the switch has no case for it and leaves the tier
            // unchanged. The base result is returned regardless of these changes.
            CurrentRestorePlan.LimitRestore = Limits.GlacierRestoreType == GlacierRestoreType.OneTier;

            switch (Limits.GlacierRestoreType)
            {
                case GlacierRestoreType.Expedited:
                    CurrentRestorePlan.GlacierRestoreTier = GlacierRestoreTiers.Expedited;
                    break;
                case GlacierRestoreType.Bulk:
                    CurrentRestorePlan.GlacierRestoreTier = GlacierRestoreTiers.Bulk;
                    break;
                case GlacierRestoreType.Standard:
                    CurrentRestorePlan.GlacierRestoreTier = GlacierRestoreTiers.Standard;
                    break;
            }
        }

        return ret;
    }

    /// <summary>
    /// Method reports the total space used by this restore operation.
    /// </summary>
    protected override void OnBeforeRun()
    {
        // Usage is reported only when History is set. The used space sent is the status's
        // uploaded-size total.
        if (History != null)
        {
            try
            {
                ReportUsageRequest req = new ReportUsageRequest();
                WebServiceFactory.SetUserAuthInfo(req);
                req.AccountID = MBSWebHelper.GetAccountIDForNotification(PlanConnection);
                req.BackupPrefix = PlanConnection.BackupPath;
                req.BucketName = MBSWebHelper.GetBucketForNotification(PlanConnection);
                req.ComputerName = Environment.MachineName;
                req.DecryptedHID = MachineIdentity<MachineSidProvider>.GetMachineSid();
                req.StorageProvider = GetWebProviderType(PlanConnection);
                req.UsedSpace = Status().TotalUploadedFileSize;
                req.ReportUsageType = ReportType.Restore;
                EndUserProxy.ReportUsageStat(req, CancelToken);
            }
            catch (System.Web.Services.Protocols.SoapException ex)
            {
                // If report errors are not ignored, EndUserException.ThrowIfEndUser runs first,
                // and then the SOAP exception is rethrown, failing the run. Otherwise the error is
                // only logged as a warning.
                if (!ErrorPolicy.IsReportErrorIgnored())
                {
                    EndUserException.ThrowIfEndUser(ex);
                    throw;
                }

                Logger.Warn(ex);
            }
        }
    }

    private bool HasInvalidPasswordError(IJob job)
    {
        // A null job counts as having no password error. Every other job is cast to BackupItem
        // before its Error is checked.
        return job != null && InvalidDecryptionPassword(((BackupItem)job).Error);
    }

    #endregion
}
