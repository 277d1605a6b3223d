/*
 * Backs up virtual machines from an ESXi session to cloud storage and reports how each machine
 * fared. Derived classes create a job per machine and move its data; this base class picks which
 * machines to process, records each job in VmResults, uploads a job's metadata once all its files
 * are finished, and turns the collected jobs into a final status, notifications, an SMTP report
 * and an event-log text. The nested TransferTracker and VmTransfer classes keep locked per-machine
 * byte counts, grouped by run number, and UpdateTransferTotals pushes those totals into the upload
 * manager and status. Deletion planning applies the retention policy to each backup path, and for
 * hybrid plans also to the hybrid destination.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Linq;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.BackupBrowser;
using TorbeRo.Backup.Engine.BackupBrowser.VM;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.WebService;
using TorbeRo.Backup.Engine.WebService.MBS;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Base;
using TorbeRo.Client;
using MbsClient = TorbeRo.Client.SG.MBS;

abstract class VirtualMachineBackupBase : CloudBackupEngine
{ 
    #region Fields

    /// <summary>
    /// Uploads the serialized job metadata file in BackupVmFile.
    /// </summary>
    protected BackupSession MetadataUploader;
    /// <summary>
    /// Upload options whose UseEncryption flag BackupVmFile turns off for the metadata upload and
    /// turns back on afterwards.
    /// </summary>
    protected BackupFileSettings FileSettings;
    /// <summary>
    /// One job per machine TryBackupVm attempted, added before its data is backed up, so a machine
    /// that fails midway is still counted as failed in the status and every report.
    /// </summary>
    protected readonly List<VmBackupJob> VmResults = new List<VmBackupJob>();
    /// <summary>
    /// Selected machines that were not found; a nonzero value makes the final status
    /// FailedWithErrors and is added to the scanned total in each notification.
    /// </summary>
    protected int MissingVmCount;
    /// <summary>
    /// Paths that PrepareDeletes visits, one retention pass each.
    /// </summary>
    protected readonly List<string> BackupPaths = new List<string>();
    /// <summary>
    /// Reported unchanged in every notification and report.
    /// </summary>
    protected string VmwareVersion = string.Empty;
    /// <summary>
    /// Created lazily and cached by GetStorageSession; use that method rather than this field.
    /// </summary>
    protected BlockLevelUploader StorageSession;

    public long ProcessedBytes;

    #endregion Fields

    #region Properties

    public TransferTracker Transfers = new TransferTracker();

    #endregion Properties

    #region Constructors

    /// <summary>
    /// Starts the run with a machine count of zero and saves the status right away, so status
    /// readers see zero before any machine is registered.
    /// </summary>
    protected VirtualMachineBackupBase(BackupVirtualMachinesPlan plan): base(plan)
    {
        ((CopyStatus)this.Status()).VmCount = 0;
        this.Status().Save();
    }

    #endregion Constructors

    #region Methods

    /// <summary>
    /// Creates the uploader on first call and returns the same instance after that. Setup runs only
    /// at creation, including copying the plan's encryption password into the application-wide
    /// decryption setting.
    /// </summary>
    protected BlockLevelUploader GetStorageSession()
    {
        if ((StorageSession == null))
        {
            StorageSession = new BlockLevelUploader(this.Plan().ID, this.Plan().GetActualConnection());
            if ((this.Plan() is RestorePlan))
            {
                StorageSession.A(((RestorePlan)(this.Plan())).RestoreNTFSPermissions);
            }

            StorageSession.A(Status());
            StorageSession.B(this.Plan().EncryptionPassword);
            AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword = this.Plan().EncryptionPassword;
        }

        return StorageSession;
    }

    private BackupVirtualMachinesPlan GetVmPlan()
    {
        return ((BackupVirtualMachinesPlan)(this.Plan()));
    }

    public void ExecuteVm(IEsxiSessionCore session, BackupServiceHost host, VirtualMachine vm)
    {
        this.ProcessVm(vm, host);
    }

    /// <summary>
    /// Each call queries the session's machine list again and returns the first selected machine
    /// whose key is not yet in processedNames, then adds that key so the next call moves on.
    /// Callers loop until null. All selects every machine, SelectedOnly selects keys listed in the
    /// plan, and OnlyRunning selects powered-on machines. Any other backup type selects nothing, so
    /// the first call returns null.
    /// </summary>
    protected VirtualMachine FindNextVm(IEsxiSessionCore session, List<string> processedNames)
    {
        foreach (VirtualMachine vm in session.GetVirtualMachines(CancelToken))
        {
            bool selected = false;
            if ((this.GetVmPlan().VMBackupType == VMBackupTypes.All))
            {
                selected = true;
            }
            else
            {
                if ((this.GetVmPlan().VMBackupType == VMBackupTypes.SelectedOnly))
                {
                    if (this.GetVmPlan().VirtualMachines.Contains(vm.GetKey()))
                    {
                        selected = true;
                    }
                }
                else
                {
                    if ((this.GetVmPlan().VMBackupType == VMBackupTypes.OnlyRunning))
                    {
                        if ((vm.GetPowerState() == VMPowerStates.Running))
                        {
                            selected = true;
                        }
                    }
                }
            }

            // The key is recorded before returning, so a machine whose backup later fails is not
            // returned again in this run.
            if ((selected && !processedNames.Contains(vm.GetKey())))
            {
                processedNames.Add(vm.GetKey());
                return vm;
            }
        }

        return null;
    }

    /// <summary>
    /// The cast to BackupRunner2 requires the runtime instance to be of that type, or it throws
    /// InvalidCastException. Any licence failure throws with the returned message before the base
    /// account check runs.
    /// </summary>
    protected override bool CheckLicenseAndAccount()
    {

        string licenseMessage;
        // The run's licence bypass (BackupRunner2's, set by tests only) covers this check too.
        if ((!((BackupRunner2)this).IsLicenseBypassedState() && !LicenseValidator.A(out licenseMessage)))
        {
            throw new Exception(licenseMessage);
        }

        return base.CheckLicenseAndAccount();
    }

    /// <summary>
    /// Schedule and manual interruptions skip the per-machine check. Otherwise, an unfinished job
    /// gives CompletedWithErrors carrying the first unfinished job's message, except when that
    /// message is empty and the size limit was exceeded. In that case control falls through.
    /// Missing machines are checked only after that, so a run with both failed and missing machines
    /// usually ends as CompletedWithErrors, not FailedWithErrors.
    /// </summary>
    protected override ExecutionStatus ResolveFinalStatus(bool bShowMessage, out BaseError be)
    {
        if ((InterruptedReason != EngineInterruptedReason.Schedule) && (InterruptedReason != EngineInterruptedReason.Manual))
        {
            int failedCount = VmResults.Count(job =>
                                   !job.AreAllFilesFinished());
            if (failedCount > 0)
            {
                if (bShowMessage)
                {
                    Logger.Error(LocalizedStrings.Messages.Ga(), (object)failedCount);
                }

                // Find cannot return null here, because failedCount > 0 guarantees at least one
                // unfinished job.
                String message = VmResults.Find(job =>
                                        !job.AreAllFilesFinished()).GetErrorMessage();
                if (!(String.IsNullOrEmpty(message)) || !(this.SizeLimitExceeded))
                {
                    be = new ExpectedError(message);
                    return ExecutionStatus.CompletedWithErrors;
                }
            }
        }

        if ((MissingVmCount > 0))
        {
            be = new GeneralError(Resources.strErrorOneOrMoreVMwareNotFound);
            return ExecutionStatus.FailedWithErrors;
        }

        return base.ResolveFinalStatus(bShowMessage, out be);
    }

    /// <summary>
    /// Copies the tracker's totals into the upload manager and status: all bytes across machines,
    /// the machines marked done, and every registered machine.
    /// </summary>
    public void UpdateTransferTotals()
    {
        UploadManager.SetUploadedBytes(Transfers.SumBytes());
        ((CopyStatus)this.Status()).UploadedVmCount = Transfers.CountDone();
        ((CopyStatus)this.Status()).VmCount = Transfers.GetVmCount();
    }

    protected void HandleItem(object sender, FileNotification notification)
    {
    }

    /// <summary>
    /// With a writer, the file entry comes straight from it. Without one, the path is looked up in
    /// the transfer history and built from its latest version. If no entry is found, the job gets
    /// an error message that depends on whether a size or search limit was hit, and no file is
    /// added.
    /// </summary>
    protected void AddFileToResult(BackupFileWriter writer, string path, VmBackupJob job)
    {

        Logger.Info(LocalizedStrings.Messages.GB(), writer != null, path);
        if ((writer == null))
        {
            BackupFileEntry entry = Transfer.GetFileEntry(path);
            if ((entry == null))
            {
                if ((this.SizeLimitExceeded || this.FileSearch.IsLimitExceeded))
                {
                    job.SetErrorMessage(Resources.strMessageFileSizeLimitExceeded);
                }
                else
                {
                    job.SetErrorMessage(LocalizedStrings.Messages.Gb());
                }

                return;
            }

            // A null OriginalSize becomes 0. IsFull uses the block-level full flag when present
            // and otherwise treats any non-differential version as full.
            VMFile file = new VMFile
                {
                    FileVersionID = ((FileVersionRecord)entry.GetLatestVersion()).GetFileVersion().DBId,
                    DateModifiedUTC = entry.GetLatestVersion().ModifyDateUTC,
                    HistoryPath = path,
                    OriginalSize = entry.GetLatestVersion().OriginalSize ?? 0,
                    Size = entry.GetLatestVersion().CompressedSize,
                    IsFull = entry.GetLatestVersion().IsBlockLevelFullVersion ?? !entry.GetLatestVersion().IsDifferential,
                    VMFileType = VMFileType.File
                };

            job.GetBackupData().AddFile(file);
        }
        else
        {
            job.AddFileEntry(writer, VMFileType.File);
        }
    }

    protected override BaseError CreateError(Exception exception)
    {
        if ((exception is VmBackupException))
        {
            return new ExpectedError(exception.Message);
        }

        return base.CreateError(exception);
    }

    /// <summary>
    /// Failures are logged, stored on the job, and sent as an operation report, then swallowed so
    /// the caller can continue with the next machine. Cancellation is rethrown so the whole run
    /// stops.
    /// </summary>
    protected void TryBackupVm(IEsxiSessionCore session, VirtualMachine vm)
    {
        VmBackupJob job = null;
        try
        {
            Logger.Info(LocalizedStrings.Messages.GC(), new Object[] { vm.GetKey()} );
            job = this.CreateResult(vm);
            this.VmResults.Add(job);

            this.BackupVmData(session, vm, job);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            Logger.Error(String.Format(LocalizedStrings.Messages.Gc(), vm), exception);

            // Unwraps one level of TargetInvocationException so the stored message and report show
            // the real cause, not the reflection wrapper.
            TargetInvocationException invocationException = exception as TargetInvocationException;
            if (invocationException != null)
            {
                if (invocationException.InnerException != null)
                {
                    exception = invocationException.InnerException;
                }
            }

            // job stays null when CreateResult itself threw, so no job message is set, but the
            // report is still added.
            if (job != null)
            {
                job.SetErrorMessage(exception.Message);
            }

            OperationReport report = new OperationReport(
                this.PlanConnection,
                exception.Message,
                OperationTypes.Backup,
                String.Format(LocalizedStrings.Messages.cO(), session.GetHostName(), vm.GetKey()),
                0,
                this.Plan().ID,
                DateTime.UtcNow,
                0);
            ErrorReporter.Add(report);
        }
    }

    /// <summary>
    /// Uploads the job's metadata only when all of its files are finished, then commits and saves
    /// the upload manager. The metadata is sent with encryption off, and the finally block turns
    /// encryption back on only if it was on at entry, even when the upload throws. History is
    /// written after the upload, again only for finished jobs.
    /// </summary>
    protected void BackupVmFile(VmBackupJob job, string path)
    {
        this.UploadManager.Begin();

        bool useEncryption = FileSettings.UseEncryption;
        bool uploaded = false;

        try
        {
            if (job.AreAllFilesFinished())
            {
                // The backup options must be reapplied to the connection after changing
                // FileSettings; changing the flag alone does not alter the upload.
                FileSettings.UseEncryption = false;
                PlanConnection.SetBackupOptions(true, FileSettings);

                String fileName = job.SerializeToFile();
                job.AddFileEntry(MetadataUploader.A(new FileRequest(fileName, path, CancelToken), false), VMFileType.Sqlite);

                uploaded = true;
            }

            if (uploaded)
            {
                this.UploadManager.Commit();
                this.UploadManager.Save();
            }
        }
        finally
        {
            if (useEncryption)
            {
                FileSettings.UseEncryption = true;
                PlanConnection.SetBackupOptions(true, FileSettings);
            }
        }

        // This check runs after the finally block, so history is not written if the metadata
        // upload threw.
        if (job.AreAllFilesFinished())
        {
            History.FillVmFileVersions(job.GetBackupData().Files);
            History.AddVmBackup(job.GetBackupData(), job.GetBackupData().Files);
        }
    }

    protected override bool IsNotificationAllowed
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Builds one machine entry per job, marked Succeeded only when all of the job's files
    /// finished. The scanned count is missing + succeeded + failed; for example, 1 missing, 3
    /// succeeded and 2 failed gives 6. With no upload manager, the list is empty and scanned equals
    /// MissingVmCount.
    /// </summary>
    protected override void SendCommonFinishedNotification()
    {

        int failedCount = 0;
        int succeededCount = 0;
        List<MbsClient.VMWareVMBackupInfo> machines = new List<MbsClient.VMWareVMBackupInfo>();

        if ((UploadManager != null))
        {
            foreach (var job in VmResults)
            {
                MbsClient.VMWareVMBackupInfo
                    info = new
                MbsClient.VMWareVMBackupInfo
                    {
                        MachineName = job.GetBackupData().MachineName,
                        Message = job.GetResultMessage(),
                        Result = job.AreAllFilesFinished() ? MbsClient.ActionCommandResult.Succeeded : MbsClient.ActionCommandResult.Failed,
                        Size = job.GetBackupData().CompressedSize
                    };
                machines.Add(info);

                if ((job.AreAllFilesFinished()))
                {
                    succeededCount++;
                }
                else
                {
                    failedCount++;
                }
            }
        }

        MbsClient.BackupNotificationVMWare
            notification = new MbsClient.BackupNotificationVMWare();
        this.FillClientNotification(notification);
        notification.Machines = machines.ToArray();
        notification.HostName = this.GetHostName();
        notification.DatabasesCopied = succeededCount;
        notification.DatabasesFailed = failedCount;
        notification.DatabasesScanned = MissingVmCount + succeededCount + failedCount;
        notification.VMWareVersion = VmwareVersion;

        bool sent =
            BackupNotification2Proxy.BackupVMWareNotification(notification, this.CancelToken);

        // A failed send is logged only when the notification was meant for the end user.
        if ((!(sent) && notification.SendNotificationToEndUser))
        {
            Logger.Error(LocalizedStrings.Messages.Cz());
        }
    }

    protected override MbsClient.BackupObjectTypes GetBackupObjectType()
    {
        return MbsClient.BackupObjectTypes.VirtualMachine;
    }

    /// <summary>
    /// Same counting as the common notification. For hybrid plans, a machine that succeeded locally
    /// is shown as failed unless the web backup status is Succeeded. The succeeded and failed
    /// counts still come from AreAllFilesFinished, so they can differ from the per-machine results
    /// shown.
    /// </summary>
    protected override void SendEmailNotification()
    {
        int failedCount = 0;
        int succeededCount = 0;
        List<VMWareVMBackupInfo> machines = new List<VMWareVMBackupInfo>();
        if ((this.UploadManager != null))
        {
            foreach (VmBackupJob job in this.VmResults)
            {
                VMWareVMBackupInfo
                    info = new
                VMWareVMBackupInfo
                    {
                        MachineName = job.GetBackupData().MachineName,
                        Message = job.GetResultMessage(),
                        Result = job.AreAllFilesFinished() ? ActionCommandResult.Succeeded : ActionCommandResult.Failed,
                        Size = job.GetBackupData().CompressedSize
                    };

                if (this.Plan().IsHybrid())
                {
                    if (info.Result == ActionCommandResult.Succeeded)
                    {
                        info.Result = ((BackupRunner2)this).GetWebBackupStatus() == BackupStatuses.Succeeded
                                         ? ActionCommandResult.Succeeded
                                         : ActionCommandResult.Failed;
                    }

                }

                machines.Add(info);

                if ((job.AreAllFilesFinished()))
                {
                    succeededCount++;
                }
                else
                {
                    failedCount++;
                }
            }
        }

        BackupNotificationVMWare
            notification = new BackupNotificationVMWare();
        this.FillWebNotification(notification);
        notification.Machines = machines.ToArray();
        notification.HostName = this.GetHostName();
        notification.DatabasesCopied = succeededCount;
        notification.DatabasesFailed = failedCount;
        notification.DatabasesScanned = MissingVmCount + succeededCount + failedCount;
        notification.VMWareVersion = VmwareVersion;

        this.Notification.BackupVMWareNotification(notification);
    }

    /// <summary>
    /// Same per-machine list and counts as the other notifications, passed with the host name and
    /// version to the report built by BuildReport.
    /// </summary>
    protected override void SendSmtpNotification()
    {
        int failedCount = 0;
        int succeededCount = 0;
        List<VMWareVMBackupInfo> machines = new List<VMWareVMBackupInfo>();

        if ((this.UploadManager != null))
        {
            foreach (var job in VmResults)
            {
                VMWareVMBackupInfo
                    info = new
                VMWareVMBackupInfo
                    {
                        MachineName = job.GetBackupData().MachineName,
                        Message = job.GetResultMessage(),
                        Result = job.AreAllFilesFinished() ? ActionCommandResult.Succeeded : ActionCommandResult.Failed,
                        Size = job.GetBackupData().CompressedSize
                    };
                machines.Add(info);

                if ((job.AreAllFilesFinished()))
                {
                    succeededCount++;
                }
                else
                {
                    failedCount++;
                }
            }
        }

        BackupReportClient report = this.BuildReport();
        report.A(this.GetHostName(), VmwareVersion, MissingVmCount + succeededCount + failedCount, succeededCount, failedCount, machines.ToArray());
    }

    /// <summary>
    /// Builds plain text with the product, assembly version, plan, destination path and bucket,
    /// elapsed time, optional user name and email, machine and file counts, upload size and status.
    /// Machine counts use the same AreAllFilesFinished rule as the notifications and stay zero when
    /// there is no upload manager.
    /// </summary>
    protected override string GetEventLogMessage()
    {

        int failedCount = 0;
        int succeededCount = 0;
        if ((this.UploadManager != null))
        {
            foreach (var job in this.VmResults)
            {
                if ((job.AreAllFilesFinished()))
                {
                    succeededCount++;
                }
                else
                {
                    failedCount++;
                }
            }
        }

        StringBuilder sb = new StringBuilder();

        sb.Append(LocalizedStrings.Messages.cA());
        sb.Append(EngineSettings.ProductName);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.ca());
        sb.Append(Assembly.GetExecutingAssembly().GetName().Version);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.cB());
        sb.Append(this.Plan().Name);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.cb());
        sb.Append(this.Plan().GetActualConnection().BackupPath);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.cC());
        sb.Append(this.Plan().GetActualConnection().Bucket);
        sb.Append(Environment.NewLine);

        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.cc());
        sb.Append(
                TordaFenLogger.TimeSpanToString(this.Status().ElapsedTime));
        sb.Append(Environment.NewLine);

        // User name and email lines are left out when empty, not printed blank.
        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.UserName))
        {
            sb.Append(LocalizedStrings.Messages.cD());
            sb.Append(EngineSettings.Instance.NotificationSettings.UserName);
            sb.Append(Environment.NewLine);
        }

        if (!string.IsNullOrEmpty(EngineSettings.Instance.NotificationSettings.Email))
        {
            sb.Append(LocalizedStrings.Messages.cd());
            sb.Append(EngineSettings.Instance.NotificationSettings.Email);
            sb.Append(Environment.NewLine);
        }

        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.GD());
        sb.Append(succeededCount);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.cF());
        sb.Append(this.Status().TotalUploadedFileCount);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.Gd());
        sb.Append(failedCount);
        sb.Append(Environment.NewLine);

        sb.Append(LocalizedStrings.Messages.dA());
        sb.Append(this.Status().TotalDeletedFileCount);
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);


        sb.Append(LocalizedStrings.Messages.cH());
        sb.Append(this.Status().TotalUploadedFileSize);
        sb.Append(Environment.NewLine);


        sb.Append(LocalizedStrings.Messages.cI());
        sb.Append(this.GetBackupStatusText());
        sb.Append(Environment.NewLine);
        sb.Append(Environment.NewLine);

        // Pre and post actions are listed only if they were both enabled and executed, each with
        // its command line and a failed or succeeded result.
        if ((this.Plan().Actions != null))
        {
            bool actionsReported = false;
            if ((this.Plan().Actions.Pre != null))
            {
                if (((BackupAction)this.Plan().Actions.Pre).Enabled && ((BackupAction)this.Plan().Actions.Pre).Executed)
                {
                    sb.AppendFormat(LocalizedStrings.Messages.cJ(),
                            ((BackupAction)this.Plan().Actions.Pre).CommandLine);
                    sb.Append(Environment.NewLine);
                    sb.AppendFormat(LocalizedStrings.Messages.cj(),
                            ((BackupAction)this.Plan().Actions.Pre).Failed
                                ? LocalizedStrings.Messages.ck()
                                : LocalizedStrings.Messages.cK());
                    sb.Append(Environment.NewLine);
                    actionsReported = true;
                }
            }

            if ((this.Plan().Actions.Post != null))
            {
                if (((BackupAction)this.Plan().Actions.Post).Enabled && ((BackupAction)this.Plan().Actions.Post).Executed)
                {
                    sb.AppendFormat(LocalizedStrings.Messages.cL(),
                            ((BackupAction)this.Plan().Actions.Post).CommandLine);
                    sb.Append(Environment.NewLine);
                    sb.AppendFormat(LocalizedStrings.Messages.cl(),
                            ((BackupAction)this.Plan().Actions.Post).Failed
                                ? LocalizedStrings.Messages.ck()
                                : LocalizedStrings.Messages.cK());
                    sb.Append(Environment.NewLine);
                    actionsReported = true;
                }
            }

            // The trailing blank line is added only when at least one action was written.
            if (actionsReported)
            {
                sb.Append(Environment.NewLine);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Refreshes the transfer history once, then for each backup path collects versions the
    /// retention policy removes, plus hybrid-destination versions for hybrid plans, and queues them
    /// as operations. Interruption is checked before each path. FilesToDeleteCount is overwritten
    /// for each path, so after the loop it holds only the last path's count.
    /// </summary>
    protected override void PrepareDeletes(ProcessingArgs args)
    {
        this.Transfer.Refresh();
        for (int index = 0; index < BackupPaths.Count; index++)
        {
            this.ThrowIfInterrupted();
            string path = BackupPaths[index];
            int deleteCount = 0;
            List<BrowseItem> items = this.FindVersionsToDelete(this.Transfer, path, this.GetVmPlan().GetRetentionPolicy());
            List<BrowseItem> hybridItems = null;
            if (this.Plan().IsHybrid())
            {
                hybridItems = this.FindHybridVersionsToDelete(path);
                if (hybridItems != null)
                {
                    items.AddRange(hybridItems);
                }
            }
            deleteCount = items.Count;
            Status().FilesToDeleteCount = deleteCount;
            Logger.Info(LocalizedStrings.Messages.Dy(), deleteCount);
            this.EnqueueOperations(args, new List<BackupItem>(items));
        }
    }

    /// <summary>
    /// Derived classes must override this. The base version throws, so PrepareDeletes fails for any
    /// subclass that does not.
    /// </summary>
    protected virtual List<BrowseItem> FindVersionsToDelete(HistoryComparer comparer, string path, RetentionPolicy policy)
    {
        throw new Exception(LocalizedStrings.Messages.GE());
    }

    /// <summary>
    /// Temporarily points the history at the hybrid connection so the shared FindVersionsToDelete
    /// searches hybrid versions. The finally block restores the previous destination ID even if the
    /// search throws, so later history writes still target the primary connection.
    /// </summary>
    private List<BrowseItem> FindHybridVersionsToDelete(string path)
    {
        List<BrowseItem> items = null;
        this.Transfer.Refresh();
        int previousId = this.History.GetConnectionId(this.PlanConnection);
        try
        {
            BaseConnection hybridConnection = this.Plan().GetActualHybridConnection();
            HistoryComparer comparer = this.CreateSearchOptions(hybridConnection, this.Transfer.CalculateChecksum, true);
            int hybridId = History.GetConnectionId(hybridConnection);
            this.History.SetDestinationId(hybridId);
            items = FindVersionsToDelete(comparer, path, GetVmPlan());
            Logger.Info(LocalizedStrings.Messages.bh(), items.Count);
        }
        finally
        {
            this.History.SetDestinationId(previousId);
        }
        return items;
    }

    #endregion Methods

    #region Nested Classes

    /// <summary>
    /// Bytes for one stream of a machine: data moved so far plus a metadata overhead estimate.
    /// </summary>
    public class StreamUsage
    {
        public long DataBytes;
        public long MetaBytes;

        public long GetTotalBytes()
        {
            return this.DataBytes + this.MetaBytes;
        }
    }

    /// <summary>
    /// Per-machine transfer state. RunId is the tracker run the machine was last registered in,
    /// IsDone marks completion, and BaseBytes is the starting size added to every total.
    /// </summary>
    public class VmTransfer
    {
        private Dictionary<string, StreamUsage> streams = new Dictionary<string, StreamUsage>();
        public VirtualMachine Vm;
        public int RunId;
        public bool IsDone;
        public long BaseBytes;

        public long GetTotalSize()
        {
            // Includes BaseBytes, so a VM with no streams yet still reports its starting size. The
            // sum takes the same lock as RecordChunk, so a stream added meanwhile is not enumerated.
            lock (((ICollection)this.streams).SyncRoot)
            {
                return streams.Sum(entry => entry.Value.GetTotalBytes()) + BaseBytes;
            }
        }

        /// <summary>
        /// Returns the live dictionary. Callers that change it outside RecordChunk should take the
        /// same SyncRoot lock.
        /// </summary>
        public Dictionary<string, StreamUsage> GetStreams()
        {
            return this.streams;
        }
        public VmTransfer(VirtualMachine vm, long baseBytes)
        {
            this.Vm = vm;
            this.BaseBytes = baseBytes;
        }

        /// <summary>
        /// The first call for a key records bytes and returns 0. Later calls return how far bytes
        /// grew past the stored value and store it, or return 0 without storing if it did not grow.
        /// For example, a stored 1,000 and a new 1,500 return 500, and then a new 1,200 returns 0
        /// with 1,500 kept. MetaBytes is set only when the key is first seen.
        /// </summary>
        public long RecordChunk(string key, long bytes, long chunkSize, bool countOverhead)
        {
            lock (((ICollection)this.streams).SyncRoot)
            {
                if ((!this.GetStreams().ContainsKey(key)))
                {
                    // With overhead counted, chunkSize must be nonzero. For example, bytes =
                    // 1,000,000 and chunkSize = 1,048,576 give 33,000,000 / 1,048,576 = 31 by
                    // integer division, plus 542, so 573.
                    this.GetStreams().Add(key, new StreamUsage
                        {
                            DataBytes = bytes,
                            MetaBytes = countOverhead ? (bytes * 33L) / chunkSize + 542 : 0
                        });
                    return 0;
                }

                long delta = bytes - this.GetStreams()[key].DataBytes;
                if (delta <= 0)
                {
                    return 0;
                }

                this.GetStreams()[key].DataBytes = bytes;
                return delta;
            }
        }
    }

    /// <summary>
    /// Tracks every machine registered in this run by key, with a run number that only moves
    /// forward. "Active" means registered in the current run or already done, so unfinished
    /// machines from earlier runs drop out of the active sums once the run advances.
    /// </summary>
    public class TransferTracker
    {
        #region Fields

        private Dictionary<string, VmTransfer> entries = new Dictionary<string, VmTransfer>();
        private int currentRun;

        #endregion Fields

        #region Constructors

        public TransferTracker()
        {
        }

        #endregion Constructors

        #region Properties

        public int GetCurrentRun()
        {
            return currentRun;
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// Ignores values that are not larger than the current run, so the run number never
        /// decreases.
        /// </summary>
        public void SetCurrentRun(int run)
        {
            if ((currentRun < run))
            {
                this.currentRun = run;
            }
        }

        public int CountDone()
        {
            lock (((ICollection)this.entries).SyncRoot)
            {
                return entries.Sum(entry => entry.Value.IsDone ? 1 : 0);
            }
        }

        public int GetVmCount()
        {
            return this.entries.Count;
        }

        public long CountActive()
        {
            lock (((ICollection)this.entries).SyncRoot)
            {
                return entries.Where(entry => this.GetCurrentRun() == entry.Value.RunId || entry.Value.IsDone).Count();
            }
        }

        /// <summary>
        /// Takes the tracker lock and then each machine's stream lock through GetTotalSize. Keep
        /// that lock order in new code to avoid deadlocks.
        /// </summary>
        public long SumBytes()
        {
            lock (((ICollection)this.entries).SyncRoot)
            {
                return entries.Sum(entry => entry.Value.GetTotalSize());
            }
        }

        /// <summary>
        /// For example, at run 3, a machine registered in run 2 and not done is excluded, while one
        /// done in run 1 is included.
        /// </summary>
        public long SumActiveBytes()
        {
            lock (((ICollection)this.entries).SyncRoot)
            {
                return
                    entries.Where(entry => this.GetCurrentRun() == entry.Value.RunId || entry.Value.IsDone).Sum(
                        entry => entry.Value.GetTotalSize());
            }
        }

        public long SumDoneBytes()
        {
            lock (((ICollection)this.entries).SyncRoot)
            {
                return entries.Where(entry => entry.Value.IsDone).Sum(entry => entry.Value.GetTotalSize());
            }
        }

        public Dictionary<string, VmTransfer> GetEntries()
        {
            return entries;
        }

        /// <summary>
        /// A machine already present keeps its original BaseBytes and streams, and only its RunId
        /// moves to the current run, which puts it back into the active sums.
        /// </summary>
        public void Register(VirtualMachine vm, long baseBytes)
        {
            lock (((ICollection)entries).SyncRoot)
            {
                if ((!entries.ContainsKey(vm.GetKey())))
                {
                    entries.Add(vm.GetKey(), new VmTransfer(vm, baseBytes));
                }

                entries[vm.GetKey()].RunId = GetCurrentRun();
            }
        }

        /// <summary>
        /// An unknown machine is ignored rather than added.
        /// </summary>
        public void MarkDone(VirtualMachine vm)
        {
            lock (((ICollection)entries).SyncRoot)
            {
                if ((entries.ContainsKey(vm.GetKey())))
                {
                    entries[vm.GetKey()].IsDone = true;
                }
            }
        }

        /// <summary>
        /// Increments under the entries lock, so the run changes between, not during, the locked
        /// sums and registrations.
        /// </summary>
        public void AdvanceRun()
        {
            lock (((ICollection)entries).SyncRoot)
            {
                SetCurrentRun(GetCurrentRun() + 1);
            }
        }

        #endregion Methods
    }

    #endregion Nested Classes

    #region Others

    /// <summary>
    /// Builds the job that TryBackupVm adds to VmResults before BackupVmData runs.
    /// </summary>
    protected abstract VmBackupJob CreateResult(VirtualMachine vm);
    /// <summary>
    /// May throw. TryBackupVm records the error on the job and continues, except for cancellation,
    /// which it rethrows.
    /// </summary>
    protected abstract void BackupVmData(IEsxiSessionCore session, VirtualMachine vm, VmBackupJob job);
    protected abstract void ProcessVm(VirtualMachine vm, BackupServiceHost host);
    /// <summary>
    /// Used as the host name in notifications and the SMTP report.
    /// </summary>
    protected abstract string GetHostName();

    #endregion Others
}
