/*
 * Restores the virtual machines listed in an ESXi restore plan from their backups onto an ESXi
 * datacenter, one plan entry per loop pass. RunBackupWork checks that the connection supports VM
 * backups and opens a fresh ESXi session on each pass. It counts the qualifying machines once,
 * picks the next entry with GetProcessingVM, finds the target datastore and hands the entry to
 * ApplyForVM, which catches and records any per-machine failure. RestoreVM resolves the backed-up
 * version, reads its config, creates the machine and queues one download per disk on Runner;
 * block-level cloud files that are not frozen are restored first and frozen back afterwards. The
 * error counter, first message and wrong-password flag set during the loop decide the result in
 * ResolveFinalStatus.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.BackupService.Properties;
using TorbeRo.Backup.DiskImage.blocklevel;
using TorbeRo.Backup.ESXiEngine;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Backup.VM.ESXi.Config;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Exceptions;
using TorbeRo.Client.SG.MBS;


/// <summary>
/// Restore engine for ESXi plans that overrides the base engine's work, final-status, deduplication
/// and object-type hooks.
/// </summary>
internal class EsxiVmRestoreTask : CloudRestoreEngine
{
    /// <summary>
    /// Created from PlanConnection in RunBackupWork before the loop and shared by every machine;
    /// RestoreVM uses it to find the source host's backed-up VM data.
    /// </summary>
    private HostConnection m_HostConnection;
    private RestoreVirtualMachinesESXiPlan m_Plan;
    /// <summary>
    /// Set when a machine fails with a decryption mismatch; it makes ResolveFinalStatus report an
    /// invalid password.
    /// </summary>
    private bool m_bWrongPassword;
    /// <summary>
    /// Zero means not yet counted, so the count is taken on the first pass that opens a session; it
    /// is the divisor of the per-machine progress range.
    /// </summary>
    private int m_TotalMachinesCount;
    /// <summary>
    /// Zero-based index of the current machine, advanced after every pass whether or not its
    /// restore succeeded.
    /// </summary>
    private int m_CurrentMachineIndex;
    /// <summary>
    /// Number of machines whose restore threw and was recorded by ApplyForVM.
    /// </summary>
    private int m_iVMError;
    /// <summary>
    /// Holds only the first failure's message, which becomes the reported error in
    /// ResolveFinalStatus.
    /// </summary>
    private string m_strFirstExceptionMessage = string.Empty;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="aPlan">Plan to execute</param>
    public EsxiVmRestoreTask(RestoreVirtualMachinesESXiPlan aPlan) : base(aPlan)
    {
        // Typed reference to the same plan given to the base class.
        m_Plan = aPlan;
        // The status is saved as PreparingBackup as soon as the task is constructed.
        Status().Save(ExecutionStatus.PreparingBackup);
    }

    /// <summary>
    /// calculates total number of restored machines
    /// </summary>
    /// <param name="virtualDeviceSearcher">configuration search accessor</param>
    /// <returns>number of restored machines</returns>
    private Int32 CalculateProcessedMachinesNumber(IEsxiSessionCore virtualDeviceSearcher)
    {
        // Counts by draining GetProcessingVM into a throwaway list: each call adds one qualifying
        // entry until it returns null, so the result is the number of plan entries that qualify
        // against the datacenter as it is now.
        var processedMachines = new List<RestoredVirtualMachine>();
        while (GetProcessingVM(virtualDeviceSearcher, processedMachines) != null) ;

        return processedMachines.Count;
    }

    /// <summary>
    /// Gets VM to be restored
    /// </summary>
    /// <param name="virtualDeviceSearcher">configuration search accessor</param>
    /// <param name="processedMachines">list of already restored machines</param>
    /// <returns></returns>
    private RestoredVirtualMachine GetProcessingVM(IEsxiSessionCore virtualDeviceSearcher, List<RestoredVirtualMachine> processedMachines)
    {
        // The datacenter is reloaded on every call, so each decision sees the current machines,
        // including ones created by earlier passes.
        var machinesConfig = (EsxiDatacenter)virtualDeviceSearcher.GetDatacenter(m_Plan.GetMachineFilter(), CancelToken);
        var currentMachines = new List<VirtualMachine>(machinesConfig.GetVirtualMachines(CancelToken));
        // Entries are scanned in plan order and the first qualifying one not yet in the list is
        // returned.
        foreach (RestoredVirtualMachine vm in m_Plan.VirtualMachines)
        {
            // The match is made on the target name NewVMName, and the processed list below tracks
            // the plan entry itself, so entries sharing a source name are each restored.
            var @current = currentMachines.Find(vmConfig => vmConfig.Name == vm.NewVMName);

            // An entry qualifies when no machine has its target name, when that machine is not
            // powered on, or when the behavior is RenameNew or ReplaceExisting; only a powered-on
            // existing machine under any other behavior is skipped.
            bool shouldBeRestored = false;
            if (@current == null)
            {
                shouldBeRestored = true;
            }
            else if (@current.GetPowerState() != VMPowerStates.PoweredOn)
            {
                shouldBeRestored = true;
            }
            else if (m_Plan.BehaviorOnCoincidence == VMRestoreBehavior.RenameNew)
            {
                shouldBeRestored = true;
            }
            else if (m_Plan.BehaviorOnCoincidence == VMRestoreBehavior.ReplaceExisting)
            {
                shouldBeRestored = true;
            }

            // Each plan entry is returned at most once per list, which is what ends both the
            // counting loop and the main restore loop.
            if (shouldBeRestored && !processedMachines.Contains(vm))
            {
                processedMachines.Add(vm);
                return vm;
            }
        }

        // Null once every qualifying entry is in the list.
        return null;
    }

    /// <inheritdoc />
    protected override Boolean HasDeduplication => true;

    /// <inheritdoc />
    protected override void RunBackupWork()
    {
        // Dedup connections must report VM support; with UseDedupApi the SGConnection is wrapped
        // in an adapter, otherwise it is read as a DedupConnection.
        if (SupportChecker.IsDedupConnection(PlanConnection))
        {
            bool vmBackupSupport = EnvironmentInfo.UseDedupApi
            ? new DedupConnectionAdapter((SGConnection)PlanConnection).IsSupportVM
            : ((DedupConnection)PlanConnection).IsSupportVM;

            if (!vmBackupSupport)
            {
                // Thrown before any session is opened, so no machine is restored.
                throw new NotSupportedException(LocalizedStrings.Messages.AccountNotSupportVmBackups);
            }
        }

        // Both are called before the loop, which queues work on Runner for every machine.
        PrepareBackup();
        EnsureRunner();

        // One host connection serves all machines in this run.
        m_HostConnection = HostConnection.Create(PlanConnection, true);

        // Holds every entry already handed to ApplyForVM, successful or not, so a failed entry is
        // not picked again.
        var restoredMachines = new List<RestoredVirtualMachine>();

        // Each pass opens its own client session and disposes it in the finally, so every machine
        // gets a new session.
        while (true)
        {
            var searchAccessor = new EsxiClient();
            var vmConfiguration = GetVirtualMachineConfiguration(searchAccessor);
            var virtualDeviceSearcher = (EsxiSession)searchAccessor.OpenSession(vmConfiguration);
            try
            {
                if (m_TotalMachinesCount == 0)
                {
                    m_TotalMachinesCount = CalculateProcessedMachinesNumber(virtualDeviceSearcher);
                }

                var processingVM = GetProcessingVM(virtualDeviceSearcher,
                    restoredMachines);
                if (processingVM == null)
                {
                    Logger.LogMessage(LocalizedStrings.Messages.AllVmsRestored);
                    break;
                }

                // For file-system connections the share is found and connected again on every
                // pass.
                if (PlanConnection is FileSystemConnection)
                {
                    EngineSettings.Instance.FindShareAndConnect(PlanConnection.GetRootFolderPath(false));
                }

                // The datastore is matched by exact name through IsTargetDatastore.
                var globalSettings = (EsxiDatacenter)virtualDeviceSearcher.GetDatacenter(m_Plan.GetMachineFilter(), CancelToken);
                var datastoreList = globalSettings.GetDatastores();
                var targetDatastore = datastoreList.Find(IsTargetDatastore);

                if (targetDatastore == null)
                {
                    // This exception is outside ApplyForVM, so it ends the whole task; the finally
                    // still disposes the session.
                    throw new Exception(LocalizedStrings.Messages.NoDatastoreFound + m_Plan.Datastore);
                }

                // The session is passed by ref because RestoreVM may replace it, and the finally
                // must dispose the one in use.
                ApplyForVM(PlanConnection, processingVM, ref virtualDeviceSearcher, globalSettings,
                    targetDatastore);
            }
            finally
            {
                virtualDeviceSearcher?.Dispose();
            }

            // Advanced after the session is disposed; a pass that breaks or throws does not reach
            // it.
            m_CurrentMachineIndex++;
        }
    }

    /// <summary>
    /// Restores VM
    /// </summary>
    /// <param name="connection">cloud client connection</param>
    /// <param name="machineEntry">machine and backup version to be restored</param>
    /// <param name="virtualDeviceSearcher">configuration search access</param>
    /// <param name="globalSettings">description of global ESXi settings which can be used for all restored machines</param>
    /// <param name="datastore">target datastore for restore</param>
    private void ApplyForVM(BaseConnection connection, RestoredVirtualMachine machineEntry, ref EsxiSession virtualDeviceSearcher, EsxiDatacenter globalSettings, EsxiDatastore datastore)
    {
        try
        {
            // The plan's password is written into the shared app settings before each machine is
            // restored.
            AppHost.Instance.Settings.AdvancedOptions.DecryptionPassword = m_Plan.EncryptionPassword;
            RestoreVM(connection, machineEntry, ref virtualDeviceSearcher, globalSettings, datastore);
        }
        catch (Exception e)
        {
            // Failures are logged, reported and counted here rather than rethrown, so the loop
            // moves on to the next machine.
            Logger.LogErrorWithReport(string.Format(LocalizedStrings.Messages.VmApplyError, machineEntry.NewVMName), e);
            var report = new OperationReport(PlanConnection, e.Message, OperationTypes.ApplyVM,
                string.Format(LocalizedStrings.Messages.ApplyProcessingVm, virtualDeviceSearcher?.HostName,
                    machineEntry.VMName),
                0L, Plan().ID, DateTime.UtcNow, 0);
            ErrorReporter.Add(report);
            m_iVMError++;

            // A decryption mismatch is remembered separately so the final status names the
            // password as the cause.
            if (e is RestoreErrorDecryptionMismatch)
            {
                m_bWrongPassword = true;
            }

            if (string.IsNullOrEmpty(m_strFirstExceptionMessage))
                m_strFirstExceptionMessage = e.Message;
        }
    }

    /// <inheritdoc />
    protected override ExecutionStatus ResolveFinalStatus(Boolean firstOccurance, out BaseError error)
    {
        // Machine errors give SuccessWithErrors with the first message, unless the run was
        // interrupted by the schedule or by hand or a wrong password was seen. Example: two
        // failures, no interruption, no password issue gives SuccessWithErrors and an
        // ExpectedError with the first failure's text.
        if (InterruptedReason != EngineInterruptedReason.Schedule && InterruptedReason != EngineInterruptedReason.Manual && !m_bWrongPassword && m_iVMError > 0)
        {
            if (firstOccurance)
                Logger.LogError(LocalizedStrings.Messages.RestoreTaskFailed, m_iVMError);

            if (String.IsNullOrEmpty(m_strFirstExceptionMessage))
                error = null;
            else
                error = new ExpectedError(m_strFirstExceptionMessage);

            return ExecutionStatus.SuccessWithErrors;
        }

        // A wrong password wins even when the run was interrupted.
        if (m_bWrongPassword)
        {
            error = new RestoreErrorInvalidPassword(Resources.strInvalidDecryptionPassword);
            return ExecutionStatus.SuccessWithErrors;
        }

        // With no recorded machine errors, the base engine decides.
        return base.ResolveFinalStatus(firstOccurance, out error);
    }


    /// <summary>
    /// Queues a FileRestoreMessage for each collected cloud file and runs Runner only if something
    /// was queued; the count is logged even when it is zero.
    /// </summary>
    private void PerformDelayedBackup(List<Tuple<IRemoteSession, BackupVersion>> cloudFiles)
    {
        bool performStatusCheck = false;
        for (int index = 0; index < cloudFiles.Count; index++)
        {
            // Item1 is read both as a FileRestoreTask and as a StoredFile, so each collected
            // session has to be both.
            Logger.LogTrace(LocalizedStrings.Messages.PreparingRestoreFile, ((FileRestoreTask)cloudFiles[index].Item1).GetName());
            var item2 = cloudFiles[index].Item2;
            // The plan id comes from the version's parent.
            var statusCheckPlan = new FileRestoreMessage((StoredFile)cloudFiles[index].Item1, item2, item2.Parent.PlanId);
            Runner.Add(statusCheckPlan);
            performStatusCheck = true;
        }

        if (performStatusCheck)
        {
            Status().Description = Resources.strNextRestoreStatusCheck;
            Status().Save();

            Runner.Run();
        }

        Logger.LogMessage(LocalizedStrings.Messages.FilesUnderDelayedRestore, cloudFiles.Count);
    }

    /// <summary>
    /// Called from RestoreVM's finally to freeze back each collected file; each failure is logged
    /// and swallowed, so one file does not stop the rest or hide an exception already in flight.
    /// </summary>
    private void CheckAfreshBlockLevel(List<Tuple<IRemoteSession, BackupVersion>> cloudFiles, ICancelable Cancelable)
    {
        Logger.LogMessage(LocalizedStrings.Messages.CloudFilesToCheckAfresh, cloudFiles.Count);

        if (cloudFiles.Count > 0)
        {
            Status().Description = Resource.strFreezingBackColdStorageFiles;
            Status().Save();

            foreach (var file in cloudFiles)
            {
                try
                {
                    file.Item1.FreezeBack(Cancelable, null);
                }
                catch (Exception ex)
                {
                    Logger.LogException(string.Format(LocalizedStrings.Messages.CloudFileCheckAfreshError, file.Item1), ex);
                }
            }
        }
    }

    /// <summary>
    /// Restores VM
    /// </summary>
    /// <param name="connection">cloud client connection</param>
    /// <param name="machine">machine to restore</param>
    /// <param name="virtualDeviceSearcher">configuration search access</param>
    /// <param name="globalSettings">description of global ESXi settings which can be used for all restored machines</param>
    /// <param name="datastore">target datastore for restore</param>
    private void RestoreVM(BaseConnection connection, RestoredVirtualMachine machine, ref EsxiSession virtualDeviceSearcher, EsxiDatacenter globalSettings, EsxiDatastore datastore)
    {
        //we need to get source vm info and select config and location of vmdks
        var host = m_HostConnection.FindHost(machine.HostName);

        // The lookup runs from host, to backed-up VM data, to the version at the plan's point in
        // time, to the transfer entry and its matching version, to the stored session; each
        // missing link throws, and ApplyForVM records it.
        if (host == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.HostNotFound, machine.HostName));

        var esxiVMs = host.GetVMData(machine.VMName);

        if (esxiVMs == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.VmListNotFound, machine.VMName));

        var cloudRestorePoint = esxiVMs.GetVersion(m_Plan.PointInTime);

        if (cloudRestorePoint == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.RestorePointNotFound, machine.VMName));

        // The entry path is built from the source host and VM names, not from the target name.
        var esxiVM = Transfer.FindEntry(LocalPathResolver.GetPath(true, machine.HostName, HostType.Esxi, machine.VMName));

        if (esxiVM == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.SourceVmEntryNotFound, machine.VMName));

        var selectedRestoreVM = esxiVM.FindVersion(cloudRestorePoint.Version);

        if (selectedRestoreVM == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.RestorePointLookupFailed, machine.VMName));

        var esxiHostObjectEntry = (StoredFile)selectedRestoreVM.GetSession();

        if (esxiHostObjectEntry == null)
            throw new Exception(string.Format(LocalizedStrings.Messages.ObjectEntryNotFound, machine.VMName));

        Status().Save(ExecutionStatus.DiscoveringRestoreTarget);

        // Only remote-session entries are prepared, and the time taken is measured in minutes.
        if (esxiHostObjectEntry is IRemoteSession)
        {
            Status().Description = Resource.strPreparingConfigFile;
            Status().Save();

            var startTime = DateTime.UtcNow;
            esxiHostObjectEntry.Prepare(CancelSource);
            var durationMinutes = DateTime.UtcNow.Subtract(startTime).TotalMinutes;
            Logger.LogTrace(LocalizedStrings.Messages.PrepareConfigMinutes, ((FileRestoreTask)esxiHostObjectEntry).GetName(), durationMinutes);
            // After a preparation longer than 15 minutes the session is flushed, disposed and
            // replaced, and globalSettings is reloaded from the new session; the datastore passed
            // in is still the one found on the old session.
            if (durationMinutes > 15)
            {
                virtualDeviceSearcher.FlushChangesToServer();
                virtualDeviceSearcher.Dispose();

                // The reference is replaced for the caller too, so RunBackupWork disposes the new
                // session in its finally.
                virtualDeviceSearcher = null;
                var searchAccessor = new EsxiClient();
                var vmConfiguration = GetVirtualMachineConfiguration(searchAccessor);
                virtualDeviceSearcher = (EsxiSession)searchAccessor.OpenSession(vmConfiguration);

                globalSettings = (EsxiDatacenter)virtualDeviceSearcher.GetDatacenter(m_Plan.GetMachineFilter(), CancelToken);

                Logger.LogMessage(LocalizedStrings.Messages.ReconnectedToDatacenter, globalSettings.Name);
            }
        }

        // Read after any reconnect and passed to every disk stream as the datastore path.
        string datastorePath = virtualDeviceSearcher.Provider.ServerAddress;

        //Create a new VM
        Status().Description = Resource.strCreatingVirtualMachine;
        Status().Save();

        //read the config file for selected restore point
        VMConfigESXi newVMConfig;
        // The stream is disposed even if parsing the XML config throws.
        Stream configStream = esxiHostObjectEntry.OpenConfig(CancelSource);
        try
        {
            newVMConfig = VMConfigESXi.FromXmlStream(configStream);
        }
        finally
        {
            configStream?.Dispose();
        }

        //read disk information for selected VM
        var allVMs = new List<VirtualMachine>(globalSettings.GetVirtualMachines(CancelToken));
        // The search uses globalSettings, which may have been reloaded above.
        var vmToBeRestored = (EsxiVirtualMachine)allVMs.Find(vmFromConfig =>
            vmFromConfig.Name == machine.NewVMName);
        // Under the rename-new behavior an existing machine with the target name is kept, and the
        // restored one takes the first free name of the form name_N beside it. Otherwise the
        // existing machine is shut down if it is running and then unconfigured before the new one
        // is created.
        string newVMName = machine.NewVMName;
        if (vmToBeRestored != null && m_Plan.BehaviorOnCoincidence == VMRestoreBehavior.RenameNew)
        {
            // Example: with "web" and "web_1" present, n=1 tries "web_1" (taken), n=2 gives
            // "web_2" and the loop stops; names are checked only against this snapshot.
            for (int n = 1; allVMs.Exists(vmFromConfig => vmFromConfig.Name == newVMName); n++)
                newVMName = machine.NewVMName + "_" + n;
        }
        else if (vmToBeRestored != null)
        {
            if (vmToBeRestored.GetPowerState() == VMPowerStates.PoweredOn)
            {
                vmToBeRestored.Shutdown(CancelToken);
            }
            vmToBeRestored.Unconfigure(CancelToken);
        }

        // The name the host actually gives the machine is read back below and used to find it for
        // power-on.
        var createdVM =
            virtualDeviceSearcher.CreateVirtualMachine(newVMConfig, newVMName, globalSettings, datastore, true, CancelToken);

        Version version = virtualDeviceSearcher.Provider.Version;
        // The identifier of the created machine is what each disk stream writes to.
        String newMachineName = createdVM.Identifier;

        string resultVmName = createdVM.Name;
        var deviceDescriptors = new List<DiskBackupItem>();
        // One descriptor per disk of the created machine, carrying its file name, id, controller
        // key, unit number, capacity and backing file, which is the write target on the server.
        foreach (EsxiVirtualDisk device in createdVM.GetDisks())
        {
            var disk = (EsxiVmDiskRef)device;
            deviceDescriptors.Add(new DiskBackupItem(disk.FileName, disk.Id, disk.ControllerKey, disk.UnitNumber, disk.CapacityInBytes)
            {
                DeviceBackingFileName = disk.BackingFileName
            });
        }

        // Changes are flushed to the server before the accessor is created and disk work begins.
        virtualDeviceSearcher.FlushChangesToServer();

        // The accessor is created for the server's version using the engine's runtime directory.
        ESXiAccessorBase.CreateInstance(version, EngineSettings.RunTimeDirectory);

        #region Block Level Corruption Detection

        // Collects block-level cloud files that are not frozen; they are restored before the disk
        // downloads and frozen back in the finally.
        List<Tuple<IRemoteSession, BackupVersion>> cloudFiles = new List<Tuple<IRemoteSession, BackupVersion>>();
        foreach (var deviceDescriptor in deviceDescriptors)
        {
            // The backed-up file name comes from the config's label for the disk's id when one
            // exists.
            string vmFileName = LookupDescriptorFileName(deviceDescriptor, newVMConfig);

            var fileName = LocalPathResolver.GetPath(true, machine.HostName, HostType.Esxi, machine.VMName, vmFileName);
            var item1 = Transfer.FindEntry(fileName);
            if (item1 == null)
                throw new Exception(
                    string.Format(LocalizedStrings.Messages.DiskEntryNotFound, vmFileName, machine.VMName));
            var item2 = item1.FindVersion(cloudRestorePoint.Version);
            if (item2 == null)
                throw new Exception(
                    string.Format(LocalizedStrings.Messages.DiskVersionNotFound, machine.VMName, cloudRestorePoint.Version));

            // Only block-level versions are checked; for each version their stream lists, the
            // cloud file is fetched, retried until unlocked and kept only if it is not frozen.
            if (item2.IsBlockLevel2)
            {
                var plugin = new VersionSource(connection, null, item2, History, CancelToken);

                var proposedCloudFiles = GetMaxAvailableBackupVersions(plugin, connection, item2);

                foreach (var proposedVersion in proposedCloudFiles)
                {
                    var proposedCloudFile = plugin.GetVersion(proposedVersion);

                    var cloudFile = Connection().GetBlockLevel2File(proposedCloudFile, BaseConnection.BlockLevelFileMode.Default) as IRemoteSession;

                    if (cloudFile != null)
                    {
                        cloudFile.RestoreRetryUntilNotLocked(CancelToken);

                        var freezed = cloudFile.IsFileFrozen(CancelToken, null);
                        if (!freezed)
                        {
                            cloudFiles.Add(Tuple.Create(cloudFile, proposedCloudFile));
                        }
                    }

                }
            }
        }

        // Called even when nothing was collected, in which case it only logs the count.
        PerformDelayedBackup(cloudFiles);

        #endregion

        Status().Description = Resource.strRestoringVMDisks;
        Status().Save();

        // The finally makes sure collected files are frozen back even if a download, power-on or
        // limit check throws.
        try
        {
            foreach (var deviceDescriptor in deviceDescriptors)
            {
                string vmFileName = LookupDescriptorFileName(deviceDescriptor, newVMConfig);
                // A new stream per disk targets the created machine's identifier and that disk's
                // backing file.
                var cloudFileStream = new EsxiConnection(m_Plan.ConnectionHost, m_Plan.RootFolder, m_Plan.BackupEncryptionKey, m_Plan.SingleBackupContainer, newMachineName, deviceDescriptor.DeviceBackingFileName, EngineSettings.Instance.VMBufferSize, datastorePath, CancelToken);

                var fileName = LocalPathResolver.GetPath(true, machine.HostName, HostType.Esxi, machine.VMName, vmFileName);
                var item1 = Transfer.FindEntry(fileName);
                if (item1 == null)
                    throw new Exception(string.Format(LocalizedStrings.Messages.DiskEntryNotFoundForRestore, vmFileName, machine.VMName));
                var item2= item1.FindVersion(cloudRestorePoint.Version);
                if (item2 == null)
                    throw new Exception(string.Format(LocalizedStrings.Messages.DiskVersionNotFoundForRestore, machine.VMName, cloudRestorePoint.Version));

                // Non-block-level versions use the backup encryption key; block-level ones use
                // BlockLevelDownload with History and the plan's encryption password.
                BackupMetafileDownload vmRestore = !item2.IsBlockLevel2
                    ? new BackupMetafileDownload(fileName, cloudFileStream, m_Plan.BackupEncryptionKey, item2)
                    : new BlockLevelDownload(History, null, fileName, cloudFileStream, m_Plan.EncryptionPassword, item2);

                Runner.Add(vmRestore);
            }

            // Each machine gets an equal slice of the progress range; with three machines, index 1
            // gives start 33 and end 66 after integer division.
            Runner.SetProgressStart(m_CurrentMachineIndex * 100 / m_TotalMachinesCount);
            Runner.SetProgressEnd((m_CurrentMachineIndex + 1) * 100 / m_TotalMachinesCount);

            // Restore limits are passed to Runner only with the dedup API, and exceeding them does
            // not fail the run inside Runner.
            if (EnvironmentInfo.UseDedupApi)
            {
                Runner.SetRestoreAvailable(RestoreAvailable);
                Runner.SetRestoreLimit(Limits.RestoreLimit);
                Runner.SetFailOnLimitExceeded(false);
            }

            // Runs every queued disk download for this machine.
            Runner.Run();
            // A separate session is opened for power-on and disposed in its finally; Single throws
            // unless exactly one machine has the created name.
            if (m_Plan.PoweronVMAfterRestore)
            {
                //Poweron the VM.
                var sccaSearchAccessor = new EsxiClient();
                var svmc = GetVirtualMachineConfiguration(sccaSearchAccessor);
                var vds = sccaSearchAccessor.OpenSession(svmc);
                try
                {
                    var sDatacenter = (EsxiDatacenter)vds.GetDatacenter(m_Plan.GetMachineFilter(), CancelToken);
                    var sAllVMs = sDatacenter.GetVirtualMachines(CancelToken);
                    var svmToBePoweredOn = (EsxiVirtualMachine)sAllVMs.Single(vmFromConfig => vmFromConfig.Name == resultVmName);

                    svmToBePoweredOn.PowerOn(sDatacenter, CancelToken);
                }
                finally
                {
                    vds?.Dispose();
                }
            }

            // Checked after the downloads and power-on; the exception reaches ApplyForVM and
            // counts as a machine error.
            if (Runner.IsLimitExceeded() && EnvironmentInfo.UseDedupApi)
            {
                throw new Exception(string.Format(Resources.strRestoreQuotaLimitExceeded, SizeFormatter.Format(Limits.RestoreLimit)));
            }
        }
        finally
        {
            Status().Description = Resource.strRestoringVMDisks;
            Status().Save();

            CheckAfreshBlockLevel(cloudFiles, CancelToken);
        }
    }

    /// <summary>
    /// Gets the block level versions available for the backed up file, requesting its preparation once if required
    /// </summary>
    /// <param name="source">block level version source</param>
    /// <param name="connection">cloud client connection</param>
    /// <param name="version">backup version of the file</param>
    /// <returns>available versions</returns>
    private List<int> GetMaxAvailableBackupVersions(IBlockLevelSource source, BaseConnection connection, BackupVersion version)
    {
        // Opens the block-level stream to read its versions; on the first
        // PreparingRequiredException it requests preparation once and retries, and a second one is
        // rethrown, so the stream is opened at most twice.
        bool preparationRequested = false;
        List<int> versions = new List<int>();
        while (true)
        {
            try
            {
                // Bad blocks are ignored only when the engine setting asks for it.
                using (var stream = new BlockLevelStream(new EncryptionKeyProvider(m_Plan.EncryptionPassword), source, EngineSettings.Instance.BlockLevelIgnoreBadBlocks ? AccessMode.IgnoreBadBlocks : AccessMode.Normal))
                {
                    // The using disposes the stream after the versions are read; other exceptions
                    // propagate to the caller.
                    versions.AddRange(stream.GetVersions());
                    break;
                }
            }
            catch (PreparingRequiredException)
            {
                if (!preparationRequested)
                {
                    Logger.LogMessage(LocalizedStrings.Messages.PreparingBlockLevelFile, version.HistoryPath);
                    var blockLevelFile = connection.GetBlockLevel2File(version, BaseConnection.BlockLevelFileMode.Prepare);
                    blockLevelFile.RequestPreparation(CancelSource);
                    preparationRequested = true;
                    continue;
                }
                throw;
            }
        }
        return versions;
    }

    /// <summary>
    /// Finds a file name which should be used to restore virtual device
    /// </summary>
    /// <param name="device">device in virtual machine</param>
    /// <param name="config">configuration of virtual machine</param>
    ///<returns>device name which should be used for restore</returns>
    private static string LookupDescriptorFileName(DiskBackupItem device, VMConfigESXi config)
    {
        // The device's own file name is the default, and the config's label for the disk id
        // replaces it when one exists.
        string fileName = device.FileName;

        string fileNameFromSameDisk = config.GetVirtualDeviceLabelByUuid(device.Id.ToString());
        if (!String.IsNullOrEmpty(fileNameFromSameDisk))
            fileName = fileNameFromSameDisk;
        return fileName;
    }

    /// <summary>
    /// Gets a virtual machine configuration for selected client profile and destination settings
    /// </summary>
    /// <returns>configuration</returns>
    private ConnectionSettings GetVirtualMachineConfiguration(EsxiClient search)
    {
        // Every session in this task uses these settings, built from the plan's host, root folder
        // and backup encryption key.
        ConnectionSettings access = (ConnectionSettings)search.CreateSettings();
        access.SetConnectionHost(m_Plan.ConnectionHost);
        access.SetRootFolder(m_Plan.RootFolder);
        access.SetEncryptionKey(m_Plan.BackupEncryptionKey);
        return access;
    }

    /// <inheritdoc />
    protected override BackupObjectTypes GetBackupObjectType() => BackupObjectTypes.WmVirtualMachine;

    /// <summary>
    /// Checks if ESXi datastore is whatever we want to restore.
    /// </summary>
    /// <param name="datastore">object to check</param>
    /// <returns>true - match, false - don't match</returns>
    private bool IsTargetDatastore(EsxiDatastore datastore)
    {
        // An exact, case-sensitive name match; Find returns the first datastore that matches.
        return datastore.Name == m_Plan.Datastore;
    }
}
