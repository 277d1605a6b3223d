/*
 * Backs up VMware ESXi virtual machines by snapshotting each machine, streaming its disks and
 * config to storage, and then removing the snapshot. RunBackup checks the platform and storage,
 * then either uploads import history or calls BackupVirtualMachines, which opens a fresh host
 * connection for each machine and hands it to TryBackupVm. BackupVmData does the per-machine work:
 * it drops any stale snapshot, prepares change block tracking, locks on vCenter and creates a
 * snapshot. It then builds disk items, uploads them and the config, and commits. Cleanup always
 * runs afterwards to dispose streams, remove the snapshot, unlock and close block files. The
 * pendingSessions list is shared: RegisterBlockFiles fills it and CloseBlockFiles empties it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.BackupBrowser.VM;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.PlanHistory.SqliteDatabaseAccessor;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Backup.ESXiEngine;
using TorbeRo.Backup.VM.ESXi.Config;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Exceptions;

internal class VmBackupTask : VirtualMachineBackupBase {
    /// <summary>
    /// Casts Plan() on every access, so the task must be built with an ESXi plan or each use throws
    /// InvalidCastException.
    /// </summary>
    private BackupVirtualMachinesESXiPlan ESXiPlan {
        get { return (BackupVirtualMachinesESXiPlan)Plan(); }
    }

    /// <summary>
    /// Block-level file sessions opened for a full re-upload; RegisterBlockFiles adds them and
    /// CloseBlockFiles, called from Cleanup, closes them and empties the list.
    /// </summary>
    private readonly List<StoredFile> pendingSessions = new List<StoredFile>();
    public VmBackupTask(BackupVirtualMachinesPlan plan) : base(plan) {}

    /// <summary>
    /// The same name is used to find a leftover snapshot before creating one and again in Cleanup
    /// to delete it, so both steps act on the snapshot this task made.
    /// </summary>
    private string GetSnapshotName(IEsxiSessionCore session) {
        string name;
        if (session.TryGetSnapshotName(out name)) {
            return name;
        }

        // Without a session-supplied name, the plan ID is formatted in, so each plan gets its own
        // snapshot name.
        return string.Format(LocalizedStrings.Messages.SnapshotNameFormat(), Plan().ID);
    }

    protected override string GetHostName() {
        return ESXiPlan.Host;
    }

    protected override VmBackupJob CreateResult(VirtualMachine virtualMachine) {
        return new EsxiBackupJob(ESXiPlan, virtualMachine.GetName(), CancelToken);
    }

    protected override void ProcessVm(VirtualMachine virtualMachine, BackupServiceHost host) {
        // Registration comes first so that the entry lookup by name below succeeds.
        Transfers.Register(virtualMachine, 20000L);
        if (Transfers.GetEntries()[virtualMachine.GetName()].IsDone) return;

        // Per-disk chunk records are kept only for ESXi machines; other machine types are
        // registered with no chunks.
        if (virtualMachine is EsxiVirtualMachine) {
            try {
                // Only EsxiVirtualDisk entries are registered, and a failure here only logs a warning
                // and does not stop the backup.
                foreach (EsxiVmDiskRef configFile in virtualMachine.GetFiles()) {
                    if (configFile is EsxiVirtualDisk) {
                        Transfers.GetEntries()[virtualMachine.GetName()].RecordChunk(configFile.GetName(), ((EsxiVirtualDisk)configFile).GetCapacity(), FileSearch.GetChunkSize(), true);
                    }
                }
            } catch (Exception ex) {
                Logger.Warn(LocalizedStrings.Messages.ConfigFileRegistrationFailed(), ex);
            }
        }
    }

    /// <summary>
    /// Handles one machine: snapshot, disk list, upload with one possible restart, config upload,
    /// commit, then Cleanup in the finally block whether or not the upload succeeded.
    /// </summary>
    protected override void BackupVmData(IEsxiSessionCore session, VirtualMachine virtualMachine, VmBackupJob job) {
        EsxiBackupJob esxiJob = (EsxiBackupJob)job;
        Status().Description = string.Format(Resources.strCreatingSnapshotVM, virtualMachine.GetName());

        var esxiVm = (EsxiVirtualMachine) virtualMachine;
        var snapshotName = GetSnapshotName(session);
        string vmName = esxiVm.GetName();

        // A snapshot already carrying this name is removed first, so the one created below is the
        // only match when Cleanup looks it up by name.
        var oldSnapshot = (VmConfigSource) esxiVm.FindSnapshot(snapshotName);
        if (oldSnapshot != null) {
            Status().Description = string.Format(Resources.strDeletingSnapshot, snapshotName);
            Status().Save();

            esxiVm.RemoveSnapshot((SnapshotHandle)oldSnapshot, false, CancelToken);
        }
        ThrowIfInterrupted();

        // With tracking requested, an unsupported machine just goes on without it. A supported but
        // disabled machine has tracking switched on only when it has no snapshots at all.
        // Otherwise NotSupportedException aborts the machine before any snapshot is made.
        bool startCBT = false;
        bool useDirectMethod = false;
        if (ESXiPlan.UseChangeBlockTracking) {
            startCBT = virtualMachine.IsCbtSupported();
            Logger.Debug(LocalizedStrings.Messages.CbtSupportedLog(), startCBT);
            if (startCBT) {
                useDirectMethod = virtualMachine.IsCbtEnabled();
                Logger.Debug(LocalizedStrings.Messages.CbtEnabledLog(), useDirectMethod);

                if (!useDirectMethod) {
                    var snapshots = esxiVm.GetSnapshots();
                    if (snapshots == null || !snapshots.Any()) {
                        virtualMachine.SetCbtEnabled(true);
                    } else {
                        throw new NotSupportedException(LocalizedStrings.Messages.CbtSnapshotsPresentError());
                    }
                }
            }
        }

        Status().Description = string.Format(Resources.strCreatingSnapshotVM, virtualMachine.GetName());
        bool lockedOnVCenter = false;
        // The finally block sits inside this using, so Cleanup finishes before the accessor is
        // disposed.
        using (ESXiAccessorBase accessor = ESXiAccessorBase.CreateInstance(session.GetClient().GetApiVersion(), EngineSettings.RunTimeDirectory)) {
            string sessionTicket = session.GetClient().GetSessionTicket();
            // The lock is taken only when the plan names a vCenter; lockedOnVCenter is passed to
            // Cleanup so it unlocks only what was locked here.
            if (!string.IsNullOrEmpty(ESXiPlan.VCenter)) {
                lockedOnVCenter = esxiVm.LockOnVCenter(ESXiPlan.ConnectionHost, ESXiPlan.Login, ESXiPlan.Password, ESXiPlan.Port, sessionTicket);
            }

            // Collects the raw host streams so Cleanup can dispose each one even when an upload
            // throws or the loop restarts.
            List<Stream> localStreamsForServerData = new List<Stream>();
            try {
                try {
                    var currentSnapshot = (VmConfigSource) esxiVm.CreateSnapshot(snapshotName, ESXiPlan.Quiesce, CancelToken);
                    string vmReference = esxiVm.GetReference();
                    List<DiskBackupItem> diskItems = new List<DiskBackupItem>();

                    ThrowIfInterrupted();
                    // Returns null unless both block-level upload and tracking are on; with null,
                    // GetChangedAreas gives null for every disk.
                    VMConfigESXi esxi = LoadPreviousConfig(esxiVm.GetName());
                    var disks = currentSnapshot.GetDisks();
                    // ShouldSkipDisk records excluded disks on the snapshot; every other disk
                    // becomes a DiskBackupItem carrying its change id, device key, capacity and
                    // changed areas.
                    foreach (EsxiVirtualDisk diskInfo in disks) {
                        if (!ShouldSkipDisk(esxiVm, diskInfo, currentSnapshot)) {
                            var changedAreas = GetChangedAreas(virtualMachine, esxi, diskInfo, currentSnapshot);
                            DiskBackupItem diskItem = new DiskBackupItem(diskInfo.GetFileName(), diskInfo.GetName(),
                                diskInfo.GetChangeId(), diskInfo.GetDeviceKey(), diskInfo.GetCapacity());
                            diskItem.SetChangedAreas(changedAreas);
                            diskItem.SetDiskId(diskInfo.GetDiskId());
                            diskItems.Add(diskItem);
                        }
                    }

                    // Serialized after the disk loop, so skipped disks added to the snapshot are
                    // part of the saved config.
                    string configText = esxiJob.SerializeConfig(currentSnapshot);
                    DetectOsFamily(session, esxiJob, currentSnapshot);
                    base.ExecuteVm(session, null, virtualMachine);
                    UpdateTransferTotals();
                    session.Refresh();
                    UploadManager.Begin();

                    bool fullBackupRequired = false;
                    bool restart;
                    // The first PreparingRequiredException sets both flags and breaks out of the
                    // disk loop. The do-while then reopens the storage session and block files and
                    // re-runs every disk. For example, with three disks failing on the second, the
                    // first disk is uploaded again on the second pass. A later
                    // PreparingRequiredException no longer restarts; it leaves result null and
                    // moves on.
                    do {
                        restart = false;
                        if (fullBackupRequired) {
                            base.GetStorageSession();
                            OpenBlockFiles(diskItems, virtualMachine.GetName());
                        }

                        foreach (DiskBackupItem diskItem in diskItems) {
                            ThrowIfInterrupted();
                            Logger.Trace(LocalizedStrings.Messages.UploadingDiskLog(), virtualMachine, diskItem.GetFileName(), vmReference, diskItem.GetSourcePath());

                            // Reads the disk straight from the host using the session ticket of
                            // the backup connection; the unwrapped stream is what goes into the
                            // disposal list.
                            Stream readStream = new VmDataStream(ESXiPlan.ConnectionHost, ESXiPlan.Login,
                                ESXiPlan.Password, ESXiPlan.Port, vmReference, diskItem.GetSourcePath(),
                                EngineSettings.Instance.VMBufferSize, sessionTicket, CancelToken);
                            localStreamsForServerData.Add(readStream);

                            readStream = new StreamWrapper(readStream);

                            // Block-level mode wraps the stream with the plan's disk and volume
                            // selection for this disk, looked up by WrapDisk.
                            if (ESXiPlan.UseBlockLevelUpload) {
                                readStream = WrapDisk(esxiVm, diskItem, readStream);
                            }

                            string fileName = diskItem.GetFileName();
                            string path = LocalPathResolver.GetPath(true, ESXiPlan.ConnectionHost, HostType.Esxi, virtualMachine.GetName(), fileName);
                            BackupFileWriter result;
                            try {
                                // readStream.Length is passed as the size, so whatever wrapper is
                                // in place must report a length.
                                result = FileSearch.Upload(readStream, path, diskItem.GetFileName(), job.GetBackupData().CreateDateUTC, readStream.Length, UploadOptions.None, diskItem.GetCapacity());
                            }
                            catch (PreparingRequiredException) {
                                if (!fullBackupRequired) {
                                    Logger.Debug(LocalizedStrings.Messages.PreparingRequiredLog());
                                    fullBackupRequired = true;
                                    restart = true;
                                    break;
                                }
                                result = null;
                            }
                            catch {
                                // Other failures close the wrapper before rethrowing; the raw
                                // stream underneath is disposed again by Cleanup.
                                readStream.Close();
                                throw;
                            }

                            ThrowIfInterrupted();
                            base.AddFileToResult(result, path, job);
                        }
                    } while (restart);

                    Status().Description = string.Empty;
                    Status().Save();
                    ThrowIfInterrupted();
                    // The config goes under the machine's path with no file name, after all disks,
                    // so it describes the disks uploaded in this run.
                    var confFile = MetadataUploader.Upload(new FileRequest(configText,
                        LocalPathResolver.GetPath(true, ESXiPlan.ConnectionHost, HostType.Esxi, virtualMachine.GetName()), CancelToken), false);
                    job.AddFileEntry(confFile, VMFileType.Config);
                    ThrowIfInterrupted();
                    UploadManager.Commit();
                    UploadManager.Save();
                    // IsDone is set only after the commit, so ProcessVm skips this machine in
                    // later rounds only once its data is saved.
                    Transfers.GetEntries()[virtualMachine.GetName()].IsDone = true;
                    UpdateTransferTotals();
                    ThrowIfInterrupted();

                    // The plan-level machine file is written only when the status shows at least
                    // one uploaded file.
                    if (Status().UploadedFileCount > 0)
                        base.BackupVmFile(job, LocalPathResolver.GetPlanPath(true, ESXiPlan.ConnectionHost, HostType.Esxi, job.GetBackupData().MachineName));

                    Status().Description = string.Empty;
                    Status().Save();
                } catch (Exception ex) {
                    Logger.Error(string.Format(LocalizedStrings.Messages.BackupVmFailedFormat(), vmName), ex);
                    throw;
                }
            }
            finally {
                Cleanup(virtualMachine, localStreamsForServerData, vmName, snapshotName, lockedOnVCenter, sessionTicket);
            }
        }
    }

    /// <summary>
    /// Uses a new connection rather than the backup session, and a fresh cancel handle for snapshot
    /// removal, so removal is not cut short by the plan's cancel token. A snapshot removal failure
    /// is only logged, and the vCenter unlock is still attempted.
    /// </summary>
    private void Cleanup(VirtualMachine virtualMachine, List<Stream> localStreamsForServerData, string vmName, string snapshotName, bool lockedOnVCenter, string sessionTicket) {
        Logger.Trace(LocalizedStrings.Messages.DisposingStreamsLog());
        foreach (Stream stream in localStreamsForServerData) {
            stream.Dispose();
        }
        localStreamsForServerData.Clear();
        Logger.Trace(LocalizedStrings.Messages.CleanupStartedLog());

        Status().Description = string.Format(Resources.strConnectingTo, ESXiPlan.ConnectionHost);
        Status().Save();

        EsxiClient client = new EsxiClient();
        ConnectionSettings settings = (ConnectionSettings)client.CreateSettings();
        settings.SetHost(ESXiPlan.ConnectionHost);
        settings.SetLogin(ESXiPlan.Login);
        settings.SetPassword(ESXiPlan.Password);
        CancellationState cancelState = new CancelableHandle();
        using (IEsxiSessionCore session = client.Connect(settings)) {
            List<VirtualMachine> machines = session.GetVirtualMachines(cancelState);
            EsxiVirtualMachine target = null;
            // A unique UUID match is used directly; when several machines share the UUID, the one
            // matching vmName is used instead. With no UUID match, target stays null and nothing
            // is removed or unlocked.
            int count = machines.Count(vm => vm.GetUuid() == virtualMachine.GetUuid());
            if (count != 0) {
                if (count == 1) {
                    target = (EsxiVirtualMachine)machines.SingleOrDefault(vm => vm.GetUuid() == virtualMachine.GetUuid());
                } else {
                    Logger.Trace(LocalizedStrings.Messages.MultipleVmsFoundLog(), virtualMachine.GetUuid());
                    Logger.Trace(LocalizedStrings.Messages.SearchingVmByNameLog(), vmName);
                    target = (EsxiVirtualMachine)machines.SingleOrDefault(vm => vm.GetName() == vmName);
                }
            }

            if (target == null) {
                Logger.Trace(LocalizedStrings.Messages.VmNotFoundLog(), vmName);
            } else {
                try {
                    var snapshot = (VmConfigSource)target.FindSnapshot(snapshotName);
                    if (snapshot != null) {
                        Status().Description = string.Format(Resources.strDeletingSnapshot, snapshotName);
                        Status().Save();
                        target.RemoveSnapshot((SnapshotHandle)snapshot, false, cancelState);
                    }
                } catch (Exception ex) {
                    Logger.Error(LocalizedStrings.Messages.DeleteSnapshotFailed(), ex);
                }

                if (lockedOnVCenter) {
                    target.UnlockOnVCenter(ESXiPlan.ConnectionHost, ESXiPlan.Login, ESXiPlan.Password, ESXiPlan.Port, sessionTicket);
                }
            }
        }

        // Runs even when the machine was not found, so sessions opened for a restart are always
        // closed.
        CloseBlockFiles(CancelToken);
        Status().Description = string.Empty;
        Status().Save();
    }

    /// <summary>
    /// Finds the plan's entry for this machine by UUID first, then by name, and its disk by disk
    /// id. diskInfoCommunication may still be null and is passed to the factory as is.
    /// </summary>
    private Stream WrapDisk(EsxiVirtualMachine esxiVm, DiskBackupItem diskItem, Stream inputStream) {
        DiskInfoCommunication diskInfoCommunication = null;

        if (ESXiPlan.VirtualMachinesEx != null) {
            var virtualMachine = ESXiPlan.VirtualMachinesEx.FirstOrDefault(vmt => !string.IsNullOrEmpty(vmt.UUID) && vmt.UUID.Equals(esxiVm.GetUuid()))
                ?? ESXiPlan.VirtualMachinesEx.FirstOrDefault(vmt => !string.IsNullOrEmpty(vmt.VMName) && vmt.VMName.Equals(esxiVm.GetName()));
            if (virtualMachine != null && virtualMachine.DiskInfo != null) {
                diskInfoCommunication = virtualMachine.DiskInfo.FirstOrDefault(disk => disk.DiskId == diskItem.GetDiskId());
            }
        }
        inputStream = BlockUploadStreamFactory.Create(inputStream, diskInfoCommunication);
        return inputStream;
    }

    private void DetectOsFamily(IEsxiSessionCore session, EsxiBackupJob job, VmConfigSource snapshot) {
        List<EsxiDatacenter> datacenters = new List<EsxiDatacenter>();
        // Each datacenter is cast to EsxiDatacenter, so any other item type throws
        // InvalidCastException and fails the machine.
        foreach (object item in session.GetDatacenters(CancelToken)) {
            datacenters.Add((EsxiDatacenter)item);
        }
        job.DetectOsFamily(snapshot, datacenters);
    }

    /// <summary>
    /// Returns null, meaning the whole disk is read, unless tracking is on, a previous config
    /// exists and both change ids are non-empty. Only the part before the first '/' is compared:
    /// "abc/12" against "abc/20" matches and asks the host for changes since "abc/12", while
    /// "abd/20" gives null.
    /// </summary>
    private Dictionary<long, long> GetChangedAreas(VirtualMachine virtualMachine, VMConfigESXi esxi, EsxiVirtualDisk diskInfo, VmConfigSource snapshot) {
        Dictionary<long, long> changedAreas = null;
        if (ESXiPlan.UseChangeBlockTracking && esxi != null) {
            string previousChangeId = VirtualMachine.GetChangeId(esxi, diskInfo.GetDeviceKey());
            Logger.Debug(LocalizedStrings.Messages.DiskCbtInfoLog(), diskInfo.GetDiskId(), previousChangeId, diskInfo.GetChangeId());
            if (!string.IsNullOrEmpty(previousChangeId) && !string.IsNullOrEmpty(diskInfo.GetChangeId())) {
                if (previousChangeId.Split('/')[0].Equals(diskInfo.GetChangeId().Split('/')[0])) {
                    changedAreas = virtualMachine.GetChangedAreas((SnapshotHandle)snapshot, diskInfo.GetDeviceKey(), diskInfo.GetCapacity(), previousChangeId);
                    Logger.Debug(LocalizedStrings.Messages.ChangedAreasCountLog(), diskInfo.GetDiskId(), changedAreas.Count);
                }
            }
        }
        return changedAreas;
    }

    /// <summary>
    /// Without a plan entry for the machine, found by UUID and then by name, every disk is kept.
    /// </summary>
    private bool ShouldSkipDisk(EsxiVirtualMachine esxiVm, EsxiVirtualDisk diskInfo, VmConfigSource currentSnapshot) {
        if (ESXiPlan.VirtualMachinesEx != null) {
            var vitrualMachineDisks =
                ESXiPlan.VirtualMachinesEx.FirstOrDefault(vmt => !string.IsNullOrEmpty(vmt.UUID) && vmt.UUID.Equals(esxiVm.GetUuid())) ??
                ESXiPlan.VirtualMachinesEx.FirstOrDefault(vmt => !string.IsNullOrEmpty(vmt.VMName) && vmt.VMName.Equals(esxiVm.GetName()));
            if (vitrualMachineDisks != null && vitrualMachineDisks.DiskInfo != null) {
                var diskInfoCommunication = vitrualMachineDisks.DiskInfo.FirstOrDefault(disk => disk.DiskId == diskInfo.GetDiskId());

                // A disk is skipped when its entry is disabled, or when it lists volumes and none
                // is enabled. It is also skipped when it has no entry but the machine lists other
                // disks. A machine with an empty or null DiskInfo list keeps all its disks. Skipped
                // disks are recorded on the snapshot so the saved config shows them.
                if ((diskInfoCommunication != null && (!diskInfoCommunication.Enabled ||
                        (diskInfoCommunication.Volumes != null && !diskInfoCommunication.Volumes.Any(vol => vol.Enabled))))
                            || (diskInfoCommunication == null && vitrualMachineDisks.DiskInfo.Any())) {
                    Logger.Debug(LocalizedStrings.Messages.DiskExcludedLog(), diskInfo.GetDiskId());
                    currentSnapshot.AddSkippedDisk(diskInfo);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Tries the history database first, picking the backup whose files match the stored config's
    /// history path and modify date. If that fails or finds nothing, it reads the config file
    /// itself from storage. Both failures are only traced, so the result may be null. The plan's
    /// encryption password is set as the global decryption password before any read.
    /// </summary>
    private VMConfigESXi LoadPreviousConfig(string vmName) {
        VMConfigESXi config = null;
        if (ESXiPlan.UseBlockLevelUpload && ESXiPlan.UseChangeBlockTracking) {
            AppHost.GetInstance().GetSettings().AdvancedOptions.DecryptionPassword = CurrentPlan.EncryptionPassword;
            BackupFileEntry configEntry = Transfer.FindEntry(LocalPathResolver.GetPath(true, ESXiPlan.Host, HostType.Esxi, vmName));
            if (History != null && configEntry != null) {
                List<BaseVMBackupData> backups = History.GetVmBackups(ESXiPlan.Host, HostType.Esxi, vmName);
                BaseVMBackupData backup = backups.FirstOrDefault(data => data.Files.Any(vmFile =>
                    configEntry.GetVersion().HistoryPath == vmFile.HistoryPath && configEntry.GetVersion().ModifyDateUTC == vmFile.DateModifiedUTC));
                if (backup != null) {
                    try {
                        string configText = History.GetConfigText(backup.DBID);
                        config = SerializeHelper<VMConfigESXi>.FromText(configText);
                    } catch (Exception ex) {
                        Logger.Trace(string.Format(LocalizedStrings.Messages.ConfigReadFromDatabaseFailed(), ESXiPlan.Host, vmName), ex);
                    }
                }
            }

            if (config == null && configEntry != null) {
                BackupVersion version = configEntry.GetVersion();
                if (version != null) {
                    try {
                        StoredFile configSession = (StoredFile)version.OpenSession();
                        configSession.Open(CancelToken);
                        using (Stream stream = configSession.GetStream(CancelToken)) {
                            config = VMConfigESXi.FromXmlStream(stream);
                        }
                    } catch (Exception ex) {
                        Logger.Trace(string.Format(LocalizedStrings.Messages.ConfigReadFromStorageFailed(), ESXiPlan.Host, vmName), ex);
                    }
                }
            }
        }
        return config;
    }

    /// <summary>
    /// Disks with no stored version are logged and left out; the rest get a block-level file opened
    /// for the restore purpose and paired with their version.
    /// </summary>
    private void OpenBlockFiles(List<DiskBackupItem> diskItems, string vmName) {
        Logger.Debug(LocalizedStrings.Messages.OpeningBlockFilesLog());
        List<BlockFileEntry> entries = new List<BlockFileEntry>();
        foreach (DiskBackupItem diskItem in diskItems) {
            string fileName = diskItem.GetFileName();
            string path = LocalPathResolver.GetPath(true, ESXiPlan.ConnectionHost, HostType.Esxi, vmName, fileName);
            BackupFileEntry entry = Transfer.FindEntry(path);
            if (entry == null || entry.GetVersion() == null) {
                Logger.Debug(LocalizedStrings.Messages.BackupFileNotFoundLog(), path);
            } else {
                BackupVersion version = entry.GetVersion();
                StoredFile blockFile = Connection().GetBlockLevel2File(version, BaseConnection.BlockLevelFilePurpose.Restore);
                BlockFileEntry blockEntry = new BlockFileEntry();
                blockEntry.BlockFile = blockFile;
                blockEntry.Version = version;
                entries.Add(blockEntry);
            }
        }
        RegisterBlockFiles(entries);
        Logger.Debug(LocalizedStrings.Messages.BlockFilesOpenedLog());
    }

    /// <summary>
    /// Only entries whose block file is a remote session are enqueued and remembered in
    /// pendingSessions. The storage session is flushed once, and only when at least one entry was
    /// enqueued.
    /// </summary>
    private void RegisterBlockFiles(List<BlockFileEntry> entries) {
        bool registered = false;
        foreach (BlockFileEntry entry in entries) {
            if (entry.BlockFile is IRemoteSession) {
                Logger.Info(LocalizedStrings.Messages.RegisteringBlockFileLog(), ((FileRestoreTask)entry.BlockFile).GetFileName());
                BackupVersion version = entry.Version;
                FileRestoreMessage message = new FileRestoreMessage(entry.BlockFile, version, version.GetOwner().GetKey());
                StorageSession.Enqueue(message);
                registered = true;
                pendingSessions.Add(entry.BlockFile);
            }
        }

        if (registered) {
            StorageSession.Flush();
        }
    }

    /// <summary>
    /// A failed close is logged at debug and the loop goes on, so one bad session does not keep the
    /// others open; the list is cleared either way.
    /// </summary>
    private void CloseBlockFiles(ICancelable cancelable) {
        if (pendingSessions.Count > 0) {
            for (int i = 0; i < pendingSessions.Count; i++) {
                try {
                    ((IRemoteSession)pendingSessions[i]).Close(cancelable, null);
                } catch (Exception ex) {
                    Logger.Debug(LocalizedStrings.Messages.CloseBlockFileFailedLog(), ex.Message);
                }
            }
        }
        pendingSessions.Clear();
    }

    /// <summary>
    /// Cancellation ends the run quietly with a debug log; every other exception reaches the
    /// caller.
    /// </summary>
    protected override void RunBackupWork() {
        try {
            RunBackup();
        } catch (OperationCanceledException ex) {
            Logger.Debug(ex);
        }
    }

    /// <summary>
    /// If ProcessSnowballImport returns false, nothing else runs. Old versions are deleted only
    /// after an uninterrupted, non-import run.
    /// </summary>
    private void RunBackup() {
        if (!PlatformInfo.Is64Bit()) {
            throw new NotSupportedException(Resources.error64BitOSRequired);
        }

        if (SupportChecker.IsDedupConnection(PlanConnection)) {
            // && binds tighter than ||, so gateway mode checks support through an adapter over
            // SGConnection and other modes cast directly to DedupConnection.
            if (EnvironmentInfo.IsGatewayMode() && !new DedupConnectionAdapter((SGConnection)PlanConnection).IsSupportVM
                || !EnvironmentInfo.IsGatewayMode() && !((DedupConnection)PlanConnection).IsSupportVM) {
                throw new NotSupportedException(LocalizedStrings.Messages.VmNotSupportedByStorage());
            }
        }

        bool importMode = false;
        bool updateTracker = false;
        if (!ProcessSnowballImport(ref importMode, ref updateTracker)) {
            return;
        }

        PrepareBackup();
        if (updateTracker) {
            UpdateTrackerPlan();
        }

        if (importMode) {
            UploadHistoryVersions();
        } else {
            BackupVirtualMachines(BackupPaths);
        }

        FinishImport();
        if (Plan().IsHybrid()) {
            RunHybridCopy();
        }

        if (InterruptedReason == EngineInterruptedReason.None && !importMode) {
            DeleteOldVersions();
        }
    }

    /// <summary>
    /// processedNames is compared at the end against the plan's machine list, so in SelectedOnly
    /// mode each listed name not in it is reported and counted as missing.
    /// </summary>
    private void BackupVirtualMachines(List<string> processedNames) {
        if (!PlatformInfo.Is64Bit()) {
            throw new NotSupportedException(Resources.error64BitOSRequired);
        }

        // Options, trackers and the session are set up only when not already interrupted; an
        // interrupted state also skips the machine loop below.
        if (!IsInterruptedState()) {
            FileSettings = CreateBackupOptions();
            FileSettings.IsSimple = false;
            FileSettings.UseVSSForDifferentialUpload = false;
            FileSettings.ReBackupModifiedSinceUTC = ESXiPlan.ReBackupModifiedSinceUTC;
            FileSettings.UseDifferentialUpload = true;
            FileSettings.UseBlockLevelUpload = ESXiPlan.UseBlockLevelUpload;
            PlanConnection.SetBackupOptions(true, FileSettings);

            UploadManager = new ProgressTracker(Plan().ID, History, Status());
            // Auto-commit is off, so uploads are committed per machine in BackupVmData after its
            // config is stored.
            UploadManager.SetAutoCommit(false);
            MetadataUploader = CreateSearch(FileSettings, IsGfsJobSelected, null);

            Status().Description = string.Format(Resources.strConnectingTo, ESXiPlan.ConnectionHost);
            Status().Save(ExecutionStatus.Running);

            BackupEngine engine = new BackupEngine(FileSettings, Transfer, Plan().ID, CancelToken);
            FileSearch = new BackupSession(FileSettings, Transfer, engine, Plan().ID, IsGfsJobSelected, CancelToken, Status(), null);
            FileSearch.AddItemHandler(OnItemProcessed);

            if (ESXiPlan.VirtualMachinesEx != null) {
                foreach (VirtualMachineDisks vmDisks in ESXiPlan.VirtualMachinesEx) {
                    if (vmDisks.DiskInfo != null) {
                        foreach (DiskInfoCommunication disk in vmDisks.DiskInfo) {
                            disk.EnabledPropertyWorksIndependently = true;
                        }
                    }
                }
            }
        }

        // Each iteration opens a new connection; the loop ends when FindNextVm returns null or an
        // interruption reason is set.
        while (!IsInterruptedState()) {
            EsxiClient client = new EsxiClient();
            ConnectionSettings settings = (ConnectionSettings)client.CreateSettings();
            settings.SetHost(ESXiPlan.ConnectionHost);
            settings.SetLogin(ESXiPlan.Login);
            settings.SetPassword(ESXiPlan.Password);
            using (IEsxiSessionCore session = client.Connect(settings)) {
                // Records the API version from the first connection only.
                if (string.IsNullOrEmpty(VmwareVersion)) {
                    VmwareVersion = session.GetClient().GetApiVersion().ToString();
                }

                VirtualMachine nextVm = FindNextVm(session, processedNames);
                if (nextVm == null) {
                    break;
                }

                if (InterruptedReason != EngineInterruptedReason.None) {
                    break;
                }

                TryBackupVm(session, nextVm);
            }
        }

        foreach (EsxiBackupJob backupJob in VmResults) {
            backupJob.Dispose();
        }

        if (ESXiPlan.VMBackupType == VMBackupTypes.SelectedOnly) {
            foreach (string missingVm in ESXiPlan.VirtualMachines.Where(name => !processedNames.Contains(name))) {
                Logger.Error(LocalizedStrings.Messages.VmNotFoundOnHostLog(), missingVm);
                ErrorReporter.Report(new OperationReport(PlanConnection, Resources.strErrorVMwareNotFound, OperationTypes.VMwarePlanning, missingVm, 0L, Plan().ID, DateTime.Now, 0));
                MissingVmCount++;
            }
        }

        Status().Description = string.Empty;
        if (IsInterruptedState()) {
            return;
        }

        // The plan upload is committed only if the throttled upload left the task uninterrupted.
        if (ShouldSavePlanInCloud()) {
            UploadManager.Begin();
            ThrottleUploader(FileSearch);
            if (!IsInterruptedState()) {
                UploadManager.Commit();
                UploadManager.Save();
            }
        }
    }

    protected override void OnDeleteProgress(object sender, DeleteProgressEventArgs args) {
    }

    /// <summary>
    /// When an import status gives a storage name, it is stamped on file writers before the base
    /// size check runs; OnItemProcessed routes every processed item here.
    /// </summary>
    protected override void CheckFileSizeLimit(BackupItem item) {
        string storageName = GetImportStatus(CurrentBackupPlan);
        if (item is BackupFileWriter && !string.IsNullOrEmpty(storageName)) {
            ((BackupFileWriter)item).SetStorageName(storageName);
        }
        base.CheckFileSizeLimit(item);
    }

    /// <summary>
    /// Builds a browse request for one path under this host and returns the versions that the
    /// retention policy marks for deletion.
    /// </summary>
    protected override List<BrowseItem> FindVersionsToDelete(HistoryComparer comparer, string path, RetentionPolicy policy) {
        IBackupRequest request = new VmBrowseRequest(ESXiPlan.ConnectionHost, HostType.Esxi, new[] { path }, policy, History, comparer, EnsureErrorTracker());
        request.Execute(CancelToken);
        return CollectDeleteItems(request);
    }

    protected override bool CheckLicenseAndAccount() {
        // A test's SetLicenseBypassed passes the socket count and the VM licence as it passes the base check.
        if (((BackupRunner2)this).IsLicenseBypassedState()) return true;
        EsxiVmEnumerator enumerator = new EsxiVmEnumerator(GetHostName(), ESXiPlan.Login, ESXiPlan.Password);
        enumerator.IsVCenter(new CancelableState());
        List<ResolvedPlanEntry> hosts = enumerator.GetHosts(new CancelableState());
        Dictionary<string, string> vmHosts = new Dictionary<string, string>();
        Dictionary<string, int> socketCounts = new Dictionary<string, int>();
        bool isVCenter = enumerator.IsVCenter(new CancelableState());
        // For vCenter, each machine name maps to its host, with a later host overwriting a
        // repeated name, and socket counts are gathered per host. The validator's total is then
        // recorded under the vCenter name. A single host records only its own socket count.
        if (isVCenter) {
            vmHosts.Clear();
            foreach (ResolvedPlanEntry host in hosts) {
                List<ResolvedEntry> entries = enumerator.GetVirtualMachines(host.GetName(), null);
                List<string> vmNames = entries.Select(entry => entry.GetName()).ToList();
                vmNames.ForEach(name => vmHosts[name] = host.GetName());
                socketCounts[host.GetName()] = enumerator.GetSocketCount(host.GetName(), null);
            }

            int total = LicenseValidator.Validate(ESXiPlan, socketCounts, vmHosts);
            BaseDatabaseUtil.A(ESXiPlan.VCenter, total);
        } else {
            int count = enumerator.GetSocketCount(ESXiPlan.ResolvedHost, null);
            BaseDatabaseUtil.A(ESXiPlan.ResolvedHost, count);
        }

        return base.CheckLicenseAndAccount();
    }

    /// <summary>
    /// Registered with FileSearch in BackupVirtualMachines, so every item it processes passes
    /// through CheckFileSizeLimit.
    /// </summary>
    private void OnItemProcessed(object sender, EventArgs<BackupItem> e) {
        CheckFileSizeLimit(e.Params);
    }

    /// <summary>
    /// Pairs a block-level file with the version it belongs to, so RegisterBlockFiles can build the
    /// restore message from the version's owner key.
    /// </summary>
    private class BlockFileEntry {
        public StoredFile BlockFile { get; set; }

        public BackupVersion Version { get; set; }
    }
}
