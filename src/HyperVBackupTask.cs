/*
 * Backs up Hyper-V virtual machines through VSS snapshots. RunBackup handles the import and
 * tracker steps, then BackupVirtualMachines sets upload options, progress tracking and the file
 * search session, and keeps connecting to the host to take the next machine until none is left.
 * For each machine, BackupVmData takes an application-rollback snapshot and works out which
 * snapshot files to exclude. It then uploads each snapshot file through UploadVmFile, expanding
 * zip containers into their entries. On a first PreparingRequiredException it registers the latest
 * block-level files for change tracking in the shared trackedBlockFiles list and retries the file
 * list once; a finally block closes those files and disposes the VSS session.
 */
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine.BackupBrowser.VM;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan.VM;
using TorbeRo.Backup.Engine.PlanHistory;
using TorbeRo.Backup.Engine.Properties;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Backup.Engine.VM;
using TorbeRo.Base.StreamImpl;
using TorbeRo.Client.Exceptions;
using TorbeRo.Client.SG.MBS;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

internal class HyperVBackupTask : VirtualMachineBackupBase
{
    /// <summary>
    /// Casts the base plan on every read; the constructor only accepts a
    /// BackupVirtualMachinesHyperVPlan.
    /// </summary>
    private BackupVirtualMachinesHyperVPlan HyperVPlan
    {
        get { return (BackupVirtualMachinesHyperVPlan)Plan(); }
    }

    /// <summary>
    /// Block-level files opened for change tracking during a rebuild; each is closed in
    /// CloseTrackedBlockFiles whatever the outcome of the backup, and the list is then emptied.
    /// </summary>
    private List<StoredFile> trackedBlockFiles = new List<StoredFile>();

    public HyperVBackupTask(BackupVirtualMachinesHyperVPlan plan) : base(plan)
    {
    }

    protected override VmBackupJob CreateResult(VirtualMachine vm)
    {
        // BackupVmData later casts the job it receives back to HyperVBackupJob, so this override
        // must keep returning that type.
        return new HyperVBackupJob(HyperVPlan, vm.GetKey(), CancelToken);
    }

    protected override BackupObjectTypes GetBackupObjectType()
    {
        return BackupObjectTypes.BOT_HyperV;
    }

    /// <summary>
    /// Registers a machine's files with a size estimate before upload; machines already marked done
    /// (IsDone) are skipped, and only Hyper-V machines on a VssBackupSession are scanned.
    /// </summary>
    protected override void ProcessVm(VirtualMachine vm, BackupServiceHost host)
    {
        // The entry lookups below index by vm.GetKey(), so the machine is registered first with a
        // 20480-byte estimate.
        Transfers.Register(vm, 20480L);

        if (Transfers.GetEntries()[vm.GetKey()].IsDone)
            return;

        if (vm is HyperVVirtualMachine)
        {
            VssBackupSession vssSession = host as VssBackupSession;

            if (vssSession == null)
                return;

            try
            {
                // Uses the machine object stored in the transfer entry rather than the vm
                // argument.
                List<string> files = vssSession.GetSnapshotFiles((HyperVVirtualMachine)Transfers.GetEntries()[vm.GetKey()].Vm);

                foreach (string file in files)
                {
                    string localPath = vssSession.GetSnapshotPath(file, CancelToken);
                    BackupMetadataFile metadata = new BackupMetadataFile(localPath);

                    // Suffix match here is case-sensitive, while UploadVmFile tests the same
                    // suffix ignoring case.
                    bool isBufferFile = file.EndsWith(LocalizedStrings.Messages.er());

                    // When the attributes value is negative as an int, the file's length is not
                    // used: only buffer or state files are recorded, with fixed estimates of
                    // 4194304 bytes for buffer files and 40960 bytes for state files; any other
                    // file in this case is not recorded.
                    if ((int)metadata.GetAttributes() < 0)
                    {
                        bool isStateFile = file.EndsWith(LocalizedStrings.Messages.Ge());
                        if (isBufferFile || isStateFile)
                        {
                            Transfers.GetEntries()[vm.GetKey()].RecordChunk(file, isBufferFile ? 4194304L : 40960L, FileSearch.GetChunkSize(), isBufferFile);
                        }
                    }
                    else if (metadata.GetAttributes() != FileAttributes.Directory)
                    {
                        // Directories are skipped; every other file is recorded with its real
                        // length and the session chunk size.
                        Transfers.GetEntries()[vm.GetKey()].RecordChunk(file, metadata.Length, FileSearch.GetChunkSize(), isBufferFile);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure stops the scan for this machine, and chunks recorded before it stay in
                // the entry.
                Logger.Error(LocalizedStrings.Messages.GF(), ex);
            }
        }
    }

    protected override void BackupVmData(IEsxiSessionCore session, VirtualMachine vm, VmBackupJob vmJob)
    {
        // Marks the lower bound for HyperVHostEvents.Collect when the backup fails or leaves files
        // unfinished.
        DateTime startTime = DateTime.UtcNow;
        VssBackupSession vssSession = new VssBackupSession();
        vssSession.SetProviderId(HyperVPlan.VSSProviderID);

        try
        {
            HyperVBackupJob job = (HyperVBackupJob)vmJob;
            HyperVVirtualMachine hyperVVm = (HyperVVirtualMachine)vm;

            // Read before the snapshot; it is a fallback in GetSnapshotExcludedFiles and is
            // rebuilt from snapshot state files further down if it yields no config.
            HyperVSnapshotConfigReader snapshotConfig = GetLocalSnapshotConfig(hyperVVm);
            if (snapshotConfig.GetConfig() != null)
                Logger.Info(string.Format(LocalizedStrings.Messages.Gf(), snapshotConfig.GetConfig().DumpConfig(LocalizedStrings.Messages.Bn())));
            else
                Logger.Warn(LocalizedStrings.Messages.GG());
            // Opens an upload batch that is only finished by the Commit and Save calls after the
            // loop, since BackupVirtualMachines turns auto-commit off.
            UploadManager.Begin();

            // Progress events put the snapshot description into the status, and the finished event
            // clears it and returns the status to upload.
            vssSession.AddSessionStatusHandler(new EventHandler<VmSnapshotProgressEventArgs>(OnVmBackupStatusChanged));
            vssSession.AddSessionFinishedHandler(new EventHandler<VmSnapshotProgressEventArgs>(OnVmBackupStatusFinished));

            BackupServiceHost.A(vssSession);

            ThrowIfInterrupted();

            // The live file list is only used to pick the VSS components; after the snapshot it is
            // replaced by the snapshot's own file list.
            List<string> files = vssSession.GetVmFiles(hyperVVm);
            HashSet<string> components = vssSession.GetComponents(files);
            List<VssComponentRequest> requests = new List<VssComponentRequest>();
            requests.Add(new HyperVWriterRequest(hyperVVm.GetName()));

            // One writer request naming this machine is sent; the same requests are completed
            // after the upload with the finished state of all files.
            vssSession.TakeSnapshot(components, requests, VssSnapshotContext.AppRollback, CancelToken);

            files = vssSession.GetSnapshotFiles(hyperVVm);

            // Computed once before uploading so the uploadFile delegate can check every name
            // against it.
            List<string> excludedFiles = GetSnapshotExcludedFiles(vm, files, vssSession, snapshotConfig);

            // Runs before UpdateTransferTotals and the upload loop.
            ExecuteVm(session, vssSession, vm);

            UpdateTransferTotals();

            // Wraps UploadVmFile so zip entries and plain files share one call shape.
            Action<string, string> uploadFile = (fileName, filePath) => UploadVmFile(job, hyperVVm, excludedFiles, fileName, filePath);

            // At most one retry: the first PreparingRequiredException sets both flags and breaks
            // the inner loop; a second one is rethrown. For example, if the third of five files
            // throws, the pass restarts from the first file after the block-level database is
            // updated.
            bool retried = false;
            bool restart;
            do
            {
                restart = false;

                if (retried)
                {
                    base.GetStorageSession();
                    // The folder name uses the same key replacement as UploadVmFile, so the
                    // lookups hit the cloud paths the upload writes to.
                    UpdateBlockLevelDatabase(files, hyperVVm.GetKey().Replace(LocalizedStrings.Messages.BU(), LocalizedStrings.Messages.Bu()), vssSession);
                }

                foreach (string file in files)
                {
                    try
                    {
                        ThrowIfInterrupted();
                        string localPath = vssSession.GetSnapshotPath(file, CancelToken);
                        if (ArchiveStore.IsZipContainer(localPath))
                        {
                            string archiveName = BackupPathHelper.GetFileName(localPath);
                            foreach (string entry in ArchiveStore.ExtractZipContainer(localPath))
                            {
                                // Zip entries are named from the archive name and the entry name,
                                // the same scheme UpdateBlockLevelDatabase uses.
                                string fileName = string.Format(LocalizedStrings.Messages.cO(), archiveName, BackupPathHelper.GetFileName(entry));
                                uploadFile(fileName, entry);
                            }
                        }
                        else
                        {
                            string fileName = BackupPathHelper.GetFileName(localPath);
                            uploadFile(fileName, localPath);
                        }
                    }
                    catch (PreparingRequiredException)
                    {
                        if (retried)
                            throw;

                        Logger.Info(LocalizedStrings.Messages.Eq());
                        retried = true;
                        restart = true;
                        break;
                    }
                }
            }
            while (restart);

            // Without a local config, one is built from the snapshot's state files so the job
            // still gets snapshot information.
            if (snapshotConfig.GetConfig() == null)
            {
                IEnumerable<string> localFiles = files.Select(file => vssSession.GetSnapshotPath(file, CancelToken));
                HyperVSnapshotStateFiles sourceItems = new HyperVSnapshotStateFiles(localFiles.Where(IsSnapshotStateFile).ToArray());
                snapshotConfig = new HyperVSnapshotConfigReader(sourceItems, hyperVVm.GetName(), null);
            }

            job.SetSnapshots(snapshotConfig.GetConfig());
            ThrowIfInterrupted();
            UploadManager.Commit();
            UploadManager.Save();
            // Set only after Save; ProcessVm skips machines marked done.
            Transfers.GetEntries()[hyperVVm.GetKey()].IsDone = true;

            UpdateTransferTotals();

            ThrowIfInterrupted();

            // Settings files and VSS request completion happen only when at least one file was
            // uploaded.
            if (Status().UploadedFileCount > 0)
            {
                BackupVmFile(job, LocalPathResolver.GetPlanPath(true, HyperVPlan.Host, HostType.HyperV, job.GetBackupData().MachineName));
                foreach (VssComponentRequest request in requests)
                {
                    BackupServiceHost.GetInstance().CompleteRequest(request, job.AreAllFilesFinished());
                }
            }

            // A partial upload still collects host events from the start time.
            if (!job.AreAllFilesFinished())
                HyperVHostEvents.Collect(startTime);
        }
        catch (Exception ex)
        {
            // Cancellation skips event collection; every exception is rethrown.
            if (!(ex is OperationCanceledException))
                HyperVHostEvents.Collect(startTime);
            throw;
        }
        finally
        {
            // Runs on success, failure or cancellation, so tracked block files are closed and VSS
            // is released.
            CloseTrackedBlockFiles(CancelToken);
            vssSession.DisposeVss();
        }
    }

    private void UploadVmFile(HyperVBackupJob job, HyperVVirtualMachine vm, List<string> excludedFiles, string fileName, string filePath)
    {
        // The name is lowercased and compared exactly, so excluded entries only match if they are
        // already lowercase.
        if (excludedFiles.Exists(excluded => excluded == fileName.ToLowerInvariant()))
        {
            Logger.Info(string.Format(LocalizedStrings.Messages.Go(), fileName, filePath));
            return;
        }

        string vmFolder = vm.GetKey().Replace(LocalizedStrings.Messages.BU(), LocalizedStrings.Messages.Bu());
        // The leading backslash is trimmed so the file lands under the machine folder.
        string cloudPath = LocalPathResolver.GetPath(true, HyperVPlan.Host, HostType.HyperV, vmFolder, fileName.TrimStart('\\'));

        // The second test runs after the first, so a path matching both suffix pairs ends up as
        // DifferencingDisk.
        VMFileType fileType = VMFileType.Other;
        if (filePath.EndsWith(LocalizedStrings.Messages.GO(), true, CultureInfo.InvariantCulture) || filePath.EndsWith(LocalizedStrings.Messages.DH(), true, CultureInfo.InvariantCulture))
            fileType = VMFileType.VirtualDisk;
        if (filePath.EndsWith(LocalizedStrings.Messages.Gn(), true, CultureInfo.InvariantCulture) || filePath.EndsWith(LocalizedStrings.Messages.er(), true, CultureInfo.InvariantCulture))
            fileType = VMFileType.DifferencingDisk;

        Logger.Info(LocalizedStrings.Messages.GP(), fileName, filePath, fileType);

        // Block-level upload applies only to disk types and only when the plan enables it, through
        // FileSettings set in BackupVirtualMachines.
        bool useBlockLevel = (fileType == VMFileType.VirtualDisk || fileType == VMFileType.DifferencingDisk) && FileSettings.UseBlockLevelUpload;
        BackupFileWriter writer = FileSearch.A(new FileRequest(filePath, cloudPath, CancelToken), new FileUploadOptions(false, useBlockLevel));
        AddFileToResult(writer, cloudPath, job);
    }

    private List<string> GetSnapshotExcludedFiles(VirtualMachine vm, List<string> files, VssBackupSession vssSession, HyperVSnapshotConfigReader localConfig)
    {
        // Only files with tracked extensions are considered, mapped to their snapshot paths.
        string[] snapshotFiles = files.Where(IsTrackedFile).Select(file => vssSession.GetSnapshotPath(file, CancelToken)).ToArray();
        BlockUploadStreamFactory.TrackedBlockFile[] blockFiles = BlockUploadStreamFactory.TrackedBlockFile.FromPaths(snapshotFiles.ToArray());
        Logger.Info(string.Format(LocalizedStrings.Messages.Gg(), snapshotFiles.Count(), string.Join(LocalizedStrings.Messages.GH(), snapshotFiles)));
        // Block files with no change map are logged for diagnosis only.
        foreach (BlockUploadStreamFactory.TrackedBlockFile blockFile in blockFiles.Where(blockFile => blockFile.GetChangeMap() == null))
            Logger.Info(blockFile.Describe(LocalizedStrings.Messages.Bn()));

        Logger.Info(LocalizedStrings.Messages.Gh());
        // A config stored in the plan for a machine whose VMName equals the key takes precedence
        // over the local one.
        HyperVSnapshotConfig config = HyperVPlan.HyperVMachinesEx.Where(machine => machine.VMName == vm.GetKey()).Select(machine => machine.SnapshotConfig).FirstOrDefault();
        if (config == null)
        {
            Logger.Info(string.Format(LocalizedStrings.Messages.GI(), vm.GetKey()));
            config = localConfig.GetConfig();
        }
        else
            Logger.Info(string.Format(LocalizedStrings.Messages.Gi(), config.DumpConfig(LocalizedStrings.Messages.Bn())));

        // With neither config, nothing is excluded.
        if (config == null)
            return new List<string>();

        List<string> excludedFiles = HyperVSnapshotConfig.PrepareExcludeFilter(config, blockFiles);
        HyperVSnapshotConfig.UpdateEnableStateByPlan(config, localConfig.GetConfig());
        return excludedFiles;
    }

    private HyperVSnapshotConfigReader GetLocalSnapshotConfig(HyperVVirtualMachine vm)
    {
        Logger.Info(string.Format(LocalizedStrings.Messages.GJ(), vm.GetName()));

        // Configuration files are looked up by machine name for the live, pre-snapshot state.
        List<string> configFiles = BootVerifier.GetConfigFiles(vm.GetName(), true, null);

        HyperVLiveConfigFiles source = new HyperVLiveConfigFiles(configFiles.ToArray(), vm.GetName(), null);
        HyperVSnapshotConfigReader config = new HyperVSnapshotConfigReader(source, vm.GetName(), null);

        Logger.Info(string.Format(LocalizedStrings.Messages.Gj(), vm.GetName(), config.GetConfig() != null ? LocalizedStrings.Messages.Gk() : LocalizedStrings.Messages.GK()));

        return config;
    }

    /// <summary>
    /// Walks the snapshot files with the same naming as the upload loop, collecting a block file
    /// entry for each file that already has a cloud version.
    /// </summary>
    private void UpdateBlockLevelDatabase(List<string> files, string vmName, VssBackupSession vssSession)
    {
        Logger.Info(LocalizedStrings.Messages.GL());
        List<BlockFileEntry> entries = new List<BlockFileEntry>();

        foreach (string file in files)
        {
            string localPath = vssSession.GetSnapshotPath(file, CancelToken);
            if (ArchiveStore.IsZipContainer(localPath))
            {
                string archiveName = BackupPathHelper.GetFileName(localPath);
                foreach (string archiveEntry in ArchiveStore.ExtractZipContainer(localPath))
                {
                    string fileName = string.Format(LocalizedStrings.Messages.cO(), archiveName, BackupPathHelper.GetFileName(archiveEntry));
                    BlockFileEntry entry = GetBlockFileEntry(fileName, vmName);
                    if (entry != null)
                        entries.Add(entry);
                }

                continue;
            }

            string name = BackupPathHelper.GetFileName(localPath);
            BlockFileEntry fileEntry = GetBlockFileEntry(name, vmName);

            if (fileEntry != null)
                entries.Add(fileEntry);
        }

        // Entries are queued for change tracking and kept open until CloseTrackedBlockFiles.
        TrackFileChanges(entries);

        Logger.Info(LocalizedStrings.Messages.Gl());
    }

    private void TrackFileChanges(List<BlockFileEntry> entries)
    {
        bool added = false;

        foreach (BlockFileEntry entry in entries)
        {
            // Only block files that are remote sessions are queued, which is why
            // CloseTrackedBlockFiles can cast every tracked file to IRemoteSession.
            if (!(entry.BlockFile is IRemoteSession))
                continue;

            Logger.Info(LocalizedStrings.Messages.Ev(), ((FileRestoreTask)entry.BlockFile).GetStoragePath());

            BackupVersion version = entry.Version;
            FileRestoreMessage message = new FileRestoreMessage(entry.BlockFile, version, version.GetOwner().GetConnection());

            StorageSession.Add(message);
            added = true;

            // Tracked here so the finally block in BackupVmData closes it even if the upload later
            // fails.
            trackedBlockFiles.Add(entry.BlockFile);
        }

        // The storage session runs only if at least one message was queued.
        if (added)
            StorageSession.Run();
    }

    private BlockFileEntry GetBlockFileEntry(string fileName, string vmName)
    {
        // Any failure along the chain, such as no file entry, no version or no block file, returns
        // null and the caller skips the file.
        try
        {
            string cloudPath = LocalPathResolver.GetPath(true, HyperVPlan.Host, HostType.HyperV, vmName, fileName.TrimStart('\\'));
            BackupVersion version = Transfer.GetFileEntry(cloudPath).GetLatestVersion();
            StoredFile blockFile = Connection().GetBlockLevel2File((IBackupVersion)version, BaseConnection.BlockLevelFilePurpose.SnapshotTime);
            BlockFileEntry entry = new BlockFileEntry();
            entry.BlockFile = blockFile;
            entry.Version = version;
            return entry;
        }
        catch
        {
            Logger.Info(LocalizedStrings.Messages.GM(), fileName, vmName);
            return null;
        }
    }

    private void CloseTrackedBlockFiles(ICancelable cancel)
    {
        // An error closing one file is logged and the rest are still closed; the list is emptied
        // either way.
        if (trackedBlockFiles.Count > 0)
            for (int i = 0; i < trackedBlockFiles.Count; i++)
            {
                try
                {
                    ((IRemoteSession)trackedBlockFiles[i]).KJ(cancel, null);
                }
                catch (Exception ex)
                {
                    Logger.Info(LocalizedStrings.Messages.EW(), ex.Message);
                }
            }
        trackedBlockFiles.Clear();
    }

    /// <summary>
    /// Cancellation is logged here instead of propagating.
    /// </summary>
    protected override void RunBackupWork()
    {
        try
        {
            RunBackup();
        }
        catch (OperationCanceledException ex)
        {
            Logger.Info(ex);
        }
    }

    private void RunBackup()
    {
        // Both flags are set by ProcessSnowballImport; a false return stops the run before
        // PrepareBackup.
        bool importOnly = false;
        bool updateTracker = false;

        if (!ProcessSnowballImport(ref importOnly, ref updateTracker))
            return;

        PrepareBackup();

        try
        {
            if (updateTracker)
                UpdateTrackerPlan();

            // Import-only runs upload history versions instead of backing up machines.
            if (importOnly)
                UploadHistoryVersions();
            else
                BackupVirtualMachines(BackupPaths);
        }
        catch (OperationCanceledException)
        {
        }

        // Reached after cancellation too, because the block above swallows
        // OperationCanceledException.
        FinishImport();

        if (Plan().IsHybrid())
            RunHybridCopy();

        // Old versions are deleted only when the run was not interrupted and was not import-only.
        if (InterruptedReason == EngineInterruptedReason.None && !importOnly)
            DeleteOldVersions();
    }

    private void BackupVirtualMachines(List<string> vmNames)
    {
        ThrowIfInterrupted();

        // Differential upload is forced on without VSS for it; the rebackup time and the
        // block-level setting come from the plan.
        FileSettings = CreateBackupOptions();
        FileSettings.IsSimple = false;
        FileSettings.UseVSSForDifferentialUpload = false;
        FileSettings.UseDifferentialUpload = true;
        FileSettings.ReBackupModifiedSinceUTC = HyperVPlan.ReBackupModifiedSinceUTC;
        FileSettings.UseBlockLevelUpload = HyperVPlan.UseBlockLevelUpload;

        PlanConnection.SetBackupOptions(true, FileSettings);

        // With auto-commit off, uploads are committed only by the explicit Commit calls in
        // BackupVmData and at the end of this method.
        UploadManager = new ProgressTracker(Plan().ID, History, Status());
        UploadManager.SetAutoCommit(false);

        MetadataUploader = CreateSearch(FileSettings, IsGfsJobSelected, null);

        Status().Save(ExecutionStatus.ES_StartUpload);

        BackupEngine engine = new BackupEngine(FileSettings, Transfer, Plan().ID, CancelToken);
        FileSearch = new BackupSession(FileSettings, Transfer, engine, Plan().ID, IsGfsJobSelected, CancelToken, Status(), null);
        // Every uploaded item passes through CheckFileSizeLimit, which also attaches the import
        // status.
        FileSearch.A(new EventHandler<EventArgs<BackupItem>>(OnFileUploaded));

        // A fresh provider and session are created for each machine and disposed after it; the
        // loop ends when FindNextVm returns null.
        while (true)
        {
            HyperVHostProvider provider = new HyperVHostProvider();
            HyperVSessionSettings settings = (HyperVSessionSettings)provider.CreateSettings();
            using (IEsxiSessionCore session = provider.Connect(settings))
            {
                VirtualMachine vm = FindNextVm(session, vmNames);
                if (vm == null)
                    break;

                TryBackupVm(session, (HyperVVirtualMachine)vm);
            }
        }

        // Jobs are disposed only after every machine has been processed.
        foreach (HyperVBackupJob job in VmResults)
            job.Dispose();

        // For a specified-machine plan, each plan machine absent from the list passed in is
        // logged, reported as not found and counted in MissingVmCount.
        if (HyperVPlan.VMBackupType == VMBackupTypes.VMBackupSpecified)
            foreach (string vmName in HyperVPlan.VirtualMachines.Where(name => !vmNames.Contains(name)))
            {
                Logger.Error(LocalizedStrings.Messages.Gm(), vmName);
                ErrorReporter.Add(new OperationReport(PlanConnection, Resources.strErrorVMwareNotFound, OperationTypes.VMwarePlanning, vmName, 0L, Plan().ID, DateTime.Now, 0));
                MissingVmCount++;
            }

        Status().Description = string.Empty;
        ThrowIfInterrupted();
        // Plan settings go through the same upload batch calls (Begin, Commit, Save) used for machine files.
        if (ShouldSavePlanInCloud())
        {
            UploadManager.Begin();
            ((BackupRunner2)this).SaveSettingsFiles(FileSearch);
            ThrowIfInterrupted();
            UploadManager.Commit();
            UploadManager.Save();
        }
    }

    protected override string GetHostName()
    {
        return HostNameProvider.GetHostName();
    }

    protected override void CheckFileSizeLimit(BackupItem item)
    {
        string status = GetImportStatus(CurrentBackupPlan);

        // The import status is attached only to file writers and only when it is non-empty.
        if (item is BackupFileWriter && !string.IsNullOrEmpty(status))
        {
            ((BackupFileWriter)item).SetImportStatus(status);
        }

        base.CheckFileSizeLimit(item);
    }

    protected override List<BrowseItem> FindVersionsToDelete(HistoryComparer comparer, string path, RetentionPolicy policy)
    {
        // The browse request runs synchronously under the cancel token before its delete
        // candidates are collected.
        VmBrowseRequest request = new VmBrowseRequest(HyperVPlan.Host, HostType.HyperV, new[] { path }, policy, History, comparer, GetPlanMutex());
        request.Execute(CancelToken);

        return CollectDeleteItems(request);
    }

    private void OnVmBackupStatusChanged(object sender, VmSnapshotProgressEventArgs e)
    {
        Status().Description = e.GetDescription();
        Status().Save(ExecutionStatus.VV_VMBackup);
    }

    private void OnVmBackupStatusFinished(object sender, VmSnapshotProgressEventArgs e)
    {
        Status().Description = string.Empty;
        Status().Save(ExecutionStatus.ES_StartUpload);
    }

    private void OnFileUploaded(object sender, EventArgs<BackupItem> e)
    {
        CheckFileSizeLimit(e.Params);
    }

    /// <summary>
    /// Two suffixes, compared ignoring case, mark snapshot state files.
    /// </summary>
    private static bool IsSnapshotStateFile(string path)
    {
        return path.EndsWith(LocalizedStrings.Messages.Ge(), StringComparison.InvariantCultureIgnoreCase) ||
            path.EndsWith(LocalizedStrings.Messages.GN(), StringComparison.InvariantCultureIgnoreCase);
    }

    /// <summary>
    /// The extension is lowercased and must equal one of four entries exactly; the list is rebuilt
    /// on each call.
    /// </summary>
    private static bool IsTrackedFile(string path)
    {
        List<string> extensions = new List<string>();

        extensions.Add(LocalizedStrings.Messages.er());
        extensions.Add(LocalizedStrings.Messages.DH());
        extensions.Add(LocalizedStrings.Messages.Gn());
        extensions.Add(LocalizedStrings.Messages.GO());

        return extensions.Contains(BackupPathHelper.GetExtension(path).ToLowerInvariant());
    }

    /// <summary>
    /// Pairs a block-level file with the backup version it was opened from, for TrackFileChanges.
    /// </summary>
    private class BlockFileEntry
    {
        public StoredFile BlockFile { get; set; }

        public BackupVersion Version { get; set; }
    }
}
