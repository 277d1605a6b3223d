/*
 * Test-restores a disk image by booting it in a temporary virtual machine and watching it.
 * PrepareSourceDisk only collects one source entry per restore disk. RunQueuedWork then opens
 * those entries as virtual disks, mounts them under a fresh output folder, and layers a VHD
 * differencing disk over each one; after that it creates, starts, checks, stops and deletes a VM
 * on them. CheckVirtualMachine polls at the plan's frame rate, inspecting copies of the
 * differencing disks and capturing screenshots. The screenshots are zipped, and the run is
 * reported as a consistency check with a result of Success or Warning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.DiskImage;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status.Error;
using TorbeRo.Backup.Engine.Utils.Report;
using TorbeRo.Base;

// Test restore disk image plan
internal class RestoreDiskImageTest : DiskImageRestore
{
    private readonly RestoreDiskImageTestPlan _testPlan;
    private static TordaFenLogger _logger = TordaFenLogger.GetLogger(LocalizedStrings.Messages.TestRestoreLoggerName());
    /// <summary>
    /// Entries keep the order of the PrepareSourceDisk calls, and that order also fixes the order
    /// of the virtual disks and the differencing disks.
    /// </summary>
    private readonly List<DiskSourceEntry> _physicalSourceStreams = new List<DiskSourceEntry>();

    public RestoreDiskImageTest(RestoreDiskImageTestPlan plan)
        : base(plan)
    {
        _testPlan = plan;
        CacheControl.SetAccessLevel(CacheAccessLevel.ReadOnly);
        SetupConfiguration();
    }

    private void SetupConfiguration()
    {
        // Replaces any RestoreDiskConfiguration the plan carried with a one-to-one mapping built
        // from DiskInfo; RunQueuedWork later reads the first entry's partition table type.
        _testPlan.RestoreDiskConfiguration = RestoreDiskImagePlan.CreateOneToOneRestoreDisks(_testPlan.DiskInfo);
    }

    protected override void PrepareSourceDisk(RestoreDisk restoreDisk)
    {
        _logger.Info(LocalizedStrings.Messages.AddingPhysicalDiskStreamToExecutionQueue());
        var stream = new DiskSourceEntry(restoreDisk.SourceDiskId.ToString(),
                                        new DiskRestoreAdapter(restoreDisk));
        // Streams are only collected here; they are opened later, when RunQueuedWork builds
        // the virtual disks.
        _physicalSourceStreams.Add(stream);
    }

    protected override void RunQueuedWork()
    {
        var outputDirectory = GetVirtualBoxPath();
        var virtualMachineName = _testPlan.GetVmName();

        // Every collected stream is opened here, and each spec is given ownership of its stream
        // through Ownership.Dispose.
        VirtualDiskSpec[] virtualDisks = (from physicalStream in _physicalSourceStreams
                                          select CreatePhysicalVirtualDisk(physicalStream)).ToArray();

        // A new GUID per run keeps repeated tests of the same VM name in separate folders under
        // the temporary base path.
        outputDirectory = BackupPathHelper.Combine(outputDirectory, String.Concat(virtualMachineName, LocalizedStrings.Messages.TestFolderSeparator(), Guid.NewGuid()));

        // The mount and differencing subfolders must exist before the drive session mounts into
        // the first and the differencing disks are written into the second.
        CreateOutputDirectory(outputDirectory);
        bool isConsistencyCheckSucceeded = false;
        string thumbnailsArchivePath = null;
        Update(String.Format(LocalizedStrings.Messages.PreparingTestFolder(), outputDirectory), null);

        // The using block disposes the session on any exit, while the explicit Unmount below is
        // reached only when nothing above it throws.
        using (var virtualDrive = VirtualDriveSession.Create(BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.MountFolderName()), virtualDisks))
        {
            _logger.InfoFormat(LocalizedStrings.Messages.StartingVM(), outputDirectory);
            // Differencing disks are made inside the session because their parents are the files
            // under the mount folder; guest writes go to these child files.
            var diskPaths = CreateDifferencingDisks(outputDirectory);
            Update(String.Format(LocalizedStrings.Messages.AddingVirtualMachineInfo(), virtualMachineName), null);
            // The boolean passed is true only when the first restore disk's source has a GPT
            // partition table; the other disks are not consulted.
            BootVerifier.CreateVm(LocalizedStrings.Messages.VerifierHostName(), virtualMachineName,
                _testPlan.RestoreDiskConfiguration.First().SourceDisk.PartitionTableType == PartitionTableType.GPT, diskPaths);
            Update(String.Format(LocalizedStrings.Messages.StartingVirtualMachine(), virtualMachineName), null);
            BootVerifier.StartVm(LocalizedStrings.Messages.VerifierHostName(), virtualMachineName);
            // The finally block stops and deletes the VM whatever the outcome of the check.
            try
            {
                Update(String.Format(LocalizedStrings.Messages.StartingRestoredVirtualMachineForIntegrityCheck(), virtualMachineName), null);
                Tuple<string, bool> test = CheckVirtualMachine(outputDirectory, virtualMachineName, diskPaths);
                thumbnailsArchivePath = test.Item1;
                isConsistencyCheckSucceeded = test.Item2;
            }
            finally
            {
                Update(String.Format(LocalizedStrings.Messages.StoppingVM(), virtualMachineName), null);
                BootVerifier.StopVm(LocalizedStrings.Messages.VerifierHostName(), virtualMachineName);
                Update(String.Format(LocalizedStrings.Messages.DeletingMachine(), virtualMachineName), null);
                BootVerifier.DeleteVm(LocalizedStrings.Messages.VerifierHostName(), virtualMachineName);
            }
            Update(String.Format(LocalizedStrings.Messages.UnmountingDisks(), BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.MountFolderName())), null);
            virtualDrive.Unmount();
        }

        // Only the mount and differencing folders are removed; the thumbnails folder and the
        // output directory itself remain.
        Update(string.Format(LocalizedStrings.Messages.DeletingDisks(), outputDirectory), null);
        ArchiveStore.DeleteDirectory(
            BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.MountFolderName()), true);
        ArchiveStore.DeleteDirectory(
            BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.DiffDisksFolderName()), true);
        Update(LocalizedStrings.Messages.Finished(), null);
        var report = new OperationReport(Plan().GetActualConnection(), LocalizedStrings.Messages.TestRestoreReportTitle(), OperationTypes.ConsistencyCheck,
                                         LocalizedStrings.Messages.ProcessingNow(), 0L, Plan().ID,
                                         DateTime.UtcNow, 0);
        report.AddArtifact(BackupPathHelper.GetFileName(thumbnailsArchivePath));
        // The report is Warning rather than Success when the last polling pass did not meet a stop
        // rule.
        report.SetResult(isConsistencyCheckSucceeded ? OperationResult.Success : OperationResult.Warning);
        ErrorReporter.Submit(report);
    }

    protected override BaseError CreateError(Exception exception)
    {
        // Hyper-V not being enabled gets its own error type, and every other exception goes to the
        // base mapping.
        if (exception is HyperVNotEnabledException)
            return new HyperVFeatureNotEnabled(exception.Message);

        return base.CreateError(exception);
    }

    /// <summary>
    /// Passing null for the picture clears any earlier screenshot, which is what the plain progress
    /// calls in RunQueuedWork do.
    /// </summary>
    private void Update(string description, byte[] picture = null)
    {
        Status().Description = description;
        Status().Picture = picture;
        Status().SaveAlways();
        Logger.Trace(description);
    }

    /// <summary>
    /// Returns the first non-null inspection across the disks in order. Each disk is copied to a
    /// temporary name derived from its path, and the copy, not the file the running VM uses, is
    /// opened and later deleted.
    /// </summary>
    private DiskInspector.DiskInspectionResult InspectDisks(string[] diskPaths)
    {
        DiskInspector.DiskInspectionResult info = null;

        foreach (var diskPath in diskPaths)
        {
            var tempFileName = BackupPathHelper.Join(diskPath, LocalizedStrings.Messages.TempFilePrefix() + BackupPathHelper.GetBaseName(diskPath));
            DiskFileManager.CopyFile(diskPath, tempFileName, true);

            // The differencing disks are VHD files (made by DiscUtils.Vhd below) whatever their extension says.
            var tempDiskImage = DiscUtils.VirtualDisk.OpenDisk(tempFileName, "VHD", FileAccess.ReadWrite, null, null);

            try
            {
                Logger.Trace(LocalizedStrings.Messages.AnalyzingDisk() + diskPath);
                info = new DiskInspector().Inspect(tempDiskImage);

                long osBootTime = new PartitionProbe().Probe(tempDiskImage);
                Logger.Trace(String.Concat(LocalizedStrings.Messages.BootTime(), osBootTime));
                if (osBootTime > 0)
                {
                    // A positive probe value turns a null inspection into a fresh result so the
                    // flags can be stored; each flag is set only on an exact match with its
                    // constant.
                    info = info ?? new DiskInspector.DiskInspectionResult();
                    info.SetWin8Detected(osBootTime == 240);
                    info.SetWin10Detected(osBootTime == 3855);
                }
            }
            finally
            {
                if (tempDiskImage != null)
                {
                    tempDiskImage.Dispose();
                }
            }

            DiskFileManager.DeleteFile(tempFileName);

            // Later disks are skipped once one yields a result; if none does, null is returned and
            // the caller substitutes a default.
            if (info != null)
            {
                break;
            }
        }

        return info;
    }

    private string[] CreateDifferencingDisks(string targetPath)
    {
        // For each entry, creates the differencing disk under the differencing folder, named from
        // the entry name and the extension, with the same-named file under the mount folder as its
        // parent; the empty using block only closes the new file.
        return _physicalSourceStreams.Select(physicalStream =>
        {
            string parentPath = BackupPathHelper.Join(targetPath, LocalizedStrings.Messages.MountFolderName(), physicalStream.GetName());
            string diskName = BackupPathHelper.Join(physicalStream.GetName(), LocalizedStrings.Messages.DifferencingDiskExtension());
            string diskPath = BackupPathHelper.Join(targetPath, LocalizedStrings.Messages.DiffDisksFolderName(), diskName);
            using (DiscUtils.Vhd.Disk.InitializeDifferencing(diskPath, parentPath))
            {
            }
            return diskPath;
        }).ToArray();
    }

    private static void CreateOutputDirectory(string outputDirectory)
    {
        _logger.Notice(LocalizedStrings.Messages.CreatingOutputDirectory(), new object[] { outputDirectory });
        ArchiveStore.CreateDirectory(BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.MountFolderName()));
        ArchiveStore.CreateDirectory(BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.DiffDisksFolderName()));
        ArchiveStore.CreateDirectory(BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.ThumbnailsFolderName()));
    }

    private static string GetVirtualBoxPath()
    {
        return string.IsNullOrEmpty(EngineSettings.Instance.MemoryManagerTemporaryFolder)
                                    ? Path.GetTempPath()
                                    : EngineSettings.Instance.MemoryManagerTemporaryFolder;
    }

    /// <summary>
    /// Returns the thumbnails archive path and whether the last pass met a stop rule.
    /// </summary>
    private Tuple<string, bool> CheckVirtualMachine(string outputDirectory, string virtualMachineName,
        string[] diskPaths)
    {
        string thumbnailsDirectory = BackupPathHelper.Combine(outputDirectory, LocalizedStrings.Messages.ThumbnailsFolderName());
        string thumbnailPathFormat = thumbnailsDirectory + LocalizedStrings.Messages.ThumbnailFilePattern();

        TimeSpan checkTime = _testPlan.CheckTime;
        TimeSpan frameRate = _testPlan.FrameRate;
        DateTime startCheckTime = DateTime.Now;
        DateTime? timeWindowsStarted = null;
        DateTime? timeIntegrityCheckStarted = null;
        bool isConsistencyCheckSucceeded = false;
        int runCount = 0;
        // Each pass sleeps one frame, inspects the disks, stamps the first sighting of a loaded OS
        // and of live SSH, captures a screenshot, and decides whether to stop.
        do
        {
            Thread.Sleep(frameRate);
            TimeSpan timeSpan = DateTime.Now - startCheckTime;
            runCount++;
            _logger.InfoFormat(LocalizedStrings.Messages.AnalyzingVm(), virtualMachineName);
            DiskInspector.DiskInspectionResult info = InspectDisks(diskPaths) ?? new DiskInspector.DiskInspectionResult
                                                {
                                                    BackupKey = _testPlan.GetActualConnection().BackupPath
                                                };

            if (info.IsOsLoaded() && !timeWindowsStarted.HasValue)
            {
                timeWindowsStarted = DateTime.Now;
            }
            // Only the first pass that sees SSH alive submits this Success report with the elapsed
            // seconds; the timestamp set afterwards blocks repeats.
            if (info.IsSshAlive() && !timeIntegrityCheckStarted.HasValue)
            {
                var reportStart = String.Concat(LocalizedStrings.Messages.ReportOsPrefix(),
                                                info.BackupKey,
                                                LocalizedStrings.Messages.ReportBackupPrefix(),
                                                _testPlan.GetActualConnection().BackupPath,
                                                LocalizedStrings.Messages.ReportSuffix());
                var report = new OperationReport(PlanConnection, reportStart,
                                                 OperationTypes.ConsistencyCheck, LocalizedStrings.Messages.ProcessingNow(),
                                                 0L, Plan().ID, _testPlan.PointInTimeUTC, (int)timeSpan.TotalSeconds);
                report.SetResult(OperationResult.Success);
                ErrorReporter.Submit(report);
                timeIntegrityCheckStarted = DateTime.Now;
            }
            // Stops once the OS has been loaded for over 15 minutes or SSH alive for over 2. For
            // example, SSH first seen at 10:00 and a pass at 10:02:30 gives 2.5 minutes, so the
            // loop stops.
            bool stop = (info.IsOsLoaded() && (DateTime.Now - timeWindowsStarted.GetValueOrDefault(DateTime.Now)).TotalMinutes > 15)
                        || (info.IsSshAlive() && (DateTime.Now - timeIntegrityCheckStarted.GetValueOrDefault(DateTime.Now)).TotalMinutes > 2);
            // Only the last pass's value survives, so leaving on the time budget or on
            // cancellation reports false unless that pass also met a stop rule.
            isConsistencyCheckSucceeded = stop;

            string progress = LocalizedStrings.Messages.ProgressSeparator();
            string[] progressDescs = new[]
                                         {
                                             LocalizedStrings.Messages.StartedPrefix() + EngineSettings.ProductName,
                                             String.Concat(LocalizedStrings.Messages.VersionPrefix(), info.BackupKey,
                                                           LocalizedStrings.Messages.ReportBackupPrefix(),
                                                           _testPlan.GetActualConnection().BackupPath,
                                                           LocalizedStrings.Messages.ReportSuffix()),
                                             String.Concat(LocalizedStrings.Messages.BackupRestoredThroughPrefix(), _testPlan.PointInTime),
                                             LocalizedStrings.Messages.IntegrityCheckStartedAfter() + timeSpan.ToString(LocalizedStrings.Messages.TimeSpanFormat()),
                                             info.IsOsLoaded() ? LocalizedStrings.Messages.WindowsInstanceStarted() : null,
                                             info.IsSshAlive() ? LocalizedStrings.Messages.SshServiceStarted() : null
                                         };
            string progressDescription = String.Join(progress, progressDescs.Where(i => i != null));
            // The pass number and elapsed time go into the file name, so every capture gets its
            // own file.
            string thumbnailPath = String.Format(thumbnailPathFormat, runCount, timeSpan.ToString(LocalizedStrings.Messages.ThumbnailTimeFormat()));
            // Status text and picture change only when the capture succeeds; otherwise the
            // previous status stays.
            if (BootVerifier.CaptureScreen(LocalizedStrings.Messages.VerifierHostName(),
                        virtualMachineName, 640, 480,
                        thumbnailPath,
                        progressDescription))
            {
                Status().Description = String.Format(LocalizedStrings.Messages.WaitingOsStart(), timeSpan.ToString(LocalizedStrings.Messages.TimeSpanFormat()));
                if (!_testPlan.InteractiveMode)
                {
                    // Shows the remaining budget as checkTime minus passes times frame length. For
                    // example, a 600 s budget, 5 s frames and pass 10 give 550 s, and time spent
                    // inspecting is not counted.
                    Status().Description = String.Format(LocalizedStrings.Messages.TimeSpanToCheckRunTimeSpan(), checkTime - TimeSpan.FromSeconds(runCount * frameRate.TotalSeconds));
                }

                byte[] picture = DiskFileManager.ReadAllBytes(thumbnailPath);
                Update(Status().Description, picture);
            }

            // Non-interactive runs end on a stop rule or after checkTime/frameRate passes, for
            // example 600 s / 5 s = 120; interactive runs end only on cancellation.
            if (!_testPlan.InteractiveMode && (stop || !(runCount < checkTime.TotalSeconds / frameRate.TotalSeconds)))
            {
                break;
            }
        } while (!CancelToken.Cancelled);

        // The archive takes every file in the thumbnails folder and is named from the VM name and
        // the current UTC time.
        string thumbnailsArchivePath = EngineSettings.GetThumbnailsArchivePath(String.Format(LocalizedStrings.Messages.ThumbnailsArchiveNameFormat(), virtualMachineName, DateTime.UtcNow));

        CreateArchive(thumbnailsDirectory, thumbnailsArchivePath);
        return new Tuple<string, bool>(thumbnailsArchivePath, isConsistencyCheckSucceeded);
    }

    private void CreateArchive(string inputFolderPath, string outputFilePath)
    {
        var zip = new ZipStorer();
        foreach (string file in ArchiveStore.GetFiles(inputFolderPath))
        {
            zip.AddFile(file, BackupPathHelper.GetFileName(file));
        }
        zip.Save(outputFilePath);
    }

    private VirtualDiskSpec CreatePhysicalVirtualDisk(DiskSourceEntry physicalStream)
    {
        return new VirtualDiskSpec(physicalStream.OpenStream(CancelToken, null, null), physicalStream.GetName(), DiscUtils.Streams.Ownership.Dispose, false);
    }
}
