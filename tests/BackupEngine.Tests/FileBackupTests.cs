/*
 * Runs FileBackupWorker end to end against local folder accounts and checks what lands in storage
 * and in the saved PlanStatus. Each test makes a fresh temp folder, points
 * EngineSettings.DefaultSettingsFolder into it and adds a FileSystemConnection to
 * EngineSettings.Instance.Accounts before building a Plan that names that account by ID. The log
 * file name is set from the plan before each run. The Run helpers bypass the license and return
 * the worker's result. HookedWorker lets a test inject plan flags and act right after
 * PrepareBackup. Stored files are compared only by their sorted contents, not by their stored
 * names.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TorbeRo.Backup.BackupService;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.WebService;
using Xunit;

public class FileBackupTests
{
    [Fact]
    public void BacksUpTheFilesThenOnlyTheChangedOneThenPurgesOldVersions()
    {
        // A unique folder per test keeps its source, storage and settings apart from every other
        // test's.
        string folder = Path.Combine(Path.GetTempPath(), "filebackup-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(folder, "source");
        string storage = Path.Combine(folder, "storage");
        Directory.CreateDirectory(Path.Combine(source, "sub"));
        Directory.CreateDirectory(Path.Combine(source, "skip"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "bee");
        File.WriteAllText(Path.Combine(source, "skip", "c.txt"), "excluded");
        // The settings folder is static, so it is repointed before this test's account is added to
        // EngineSettings.Instance.
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = storage };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        plan.Notification.GenerateReport = true;
        plan.Items.Add(new PlanItem(source));
        // Excluding "skip" means c.txt ("excluded") must never show up in the stored contents
        // checked below.
        plan.ExcludedItems.Add(new PlanItem(Path.Combine(source, "skip")));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        // The first run uploads a.txt and sub/b.txt, hence two uploaded files.
        Assert.True(Run(plan));
        // Storage mirrors the absolute source path under the root; the leading '/' is trimmed
        // because Path.Combine returns its second argument unchanged when that argument is rooted,
        // which would drop the storage root.
        Assert.Equal(new[] { "bee", "first" }, StoredContents(Path.Combine(storage, source.TrimStart('/'))));
        Assert.Equal(2, PlanStatus.Load(plan.ID).UploadedFileCount);

        File.WriteAllText(Path.Combine(source, "a.txt"), "second");
        // Moving the write time a minute ahead gives the second run a newer modification time even
        // if the rewrite falls within the timestamp resolution of the first write.
        File.SetLastWriteTimeUtc(Path.Combine(source, "a.txt"), DateTime.UtcNow.AddMinutes(1));
        Assert.True(Run(plan));
        // "first" is still stored as the older version of a.txt beside the new "second".
        Assert.Equal(new[] { "bee", "first", "second" }, StoredContents(Path.Combine(storage, source.TrimStart('/'))));
        PlanStatus status = PlanStatus.Load(plan.ID);
        // Only a.txt changed, so one upload; DataSize 6 is the byte length of "second".
        Assert.Equal(1, status.UploadedFileCount);
        Assert.Equal(6, status.DataSize);
        // GenerateReport is on, so each of the two runs leaves one report under $Reports$/<plan
        // ID>.
        string[] reports = Directory.GetFiles(Path.Combine(storage, "$Reports$", plan.ID.ToString()), "*", SearchOption.AllDirectories);
        Assert.Equal(2, reports.Length);
        // The report whose path sorts last is taken as the second run's, which lists a.txt and not
        // the unchanged b.txt.
        string report = File.ReadAllText(reports.OrderBy(r => r).Last());
        Assert.Contains("a.txt", report);
        Assert.DoesNotContain("b.txt", report);
        // The history path uses forward slashes, and a.txt now has two versions recorded.
        Assert.Equal(2, new HistoryComparer(connection, true, false).B().GetFile(Path.Combine(source, "a.txt").Replace('\\', '/')).Versions.Count);

        // Keeping one version makes the third run purge "first", counted as one deleted file.
        plan.RetentionNumberOfVersions = 1;
        Assert.True(Run(plan));
        Assert.Equal(new[] { "bee", "second" }, StoredContents(Path.Combine(storage, source.TrimStart('/'))));
        Assert.Equal(1, PlanStatus.Load(plan.ID).DeletedFileCount);
    }

    // A file that cannot be stored makes the run an Error with one failed file; a missing source path only a Warning.
    [Theory]
    [InlineData(true, ExecutionStatus.Error, 1, 1)]
    [InlineData(false, ExecutionStatus.Warning, 2, 0)]
    public void FinalStatusCountsTheFailedFiles(bool blockOne, ExecutionStatus mode, int uploaded, int failed)
    {
        string folder = Path.Combine(Path.GetTempPath(), "filebackup-" + Guid.NewGuid().ToString("N"));
        // stored is where the source's files land under the storage root, with the leading '/'
        // trimmed for Path.Combine.
        string source = Path.Combine(folder, "source"), stored = Path.Combine(folder, "storage", source.TrimStart('/'));
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        File.WriteAllText(Path.Combine(source, "b.txt"), "bee");
        Directory.CreateDirectory(stored);
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        plan.Items.Add(new PlanItem(source));
        if (blockOne)
        {
            // A plain file at the spot where b.txt's folder of versions belongs makes storing
            // b.txt fail, so a.txt is the one upload and b.txt the one failure.
            File.WriteAllText(Path.Combine(stored, "b.txt"), "a file where b.txt's folder of versions goes");
        }
        else
        {
            // A source path that does not exist still lets both files upload with none failed, and
            // lowers the run only to a Warning.
            plan.Items.Add(new PlanItem(Path.Combine(folder, "missing")));
        }
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        // Run returns false for both the Error and the Warning outcome.
        Assert.False(Run(plan));
        PlanStatus status = PlanStatus.Load(plan.ID);
        Assert.Equal(mode, status.Mode);
        Assert.Equal(uploaded, status.UploadedFileCount);
        Assert.Equal(failed, status.FailedFileCount);
    }

    // A plan with no pre/post actions completes and, in managed mode, its finished notice reaches the server.
    [Fact]
    public void PlanWithoutActionsCompletesAndSendsItsFinishedNotice()
    {
        string folder, source = NewSource(out folder);
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        // Actions set to null covers a plan with no pre or post action object at all.
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString(), Actions = null };
        plan.Items.Add(new PlanItem(source));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        WebServiceOutbox.Folder = Path.Combine(folder, "outbox");
        // The outbox folder and EnvironmentInfo.A are static, so the finally block puts both back
        // for later tests.
        EnvironmentInfo.A(true);
        try
        {
            Assert.True(Run(plan));
        }
        finally
        {
            EnvironmentInfo.A(false);
            WebServiceOutbox.Folder = null;
        }
        Assert.Equal(ExecutionStatus.Completed, PlanStatus.Load(plan.ID).Mode);
        // Exactly one XML notice whose name contains the plan name "Files" must be in the outbox.
        Assert.Single(Directory.GetFiles(Path.Combine(folder, "outbox"), "*_Files_*.xml"));
    }

    // A fixed drive low on space makes the run a Warning, also when a post command resolved the status first.
    [Fact]
    public void LowSpaceOnAFixedDriveStaysAWarningAfterThePostCommandCheck()
    {
        string folder, source = NewSource(out folder);
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        // Out-of-space warnings are enabled with a threshold of 100 and the account's own root in
        // Excluded; the run is still expected to end as a Warning.
        EngineSettings.Instance.OutOfSpaceWarningsOnBackup = new OutOfSpaceWarnings
        {
            Enabled = true, Threshold = 100, Excluded = new System.Collections.Generic.List<string> { connection.RootPath }
        };
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        // "true" is a command that exits with success, so the post command itself cannot be what
        // lowers the status.
        plan.Actions.Post = new BackupAction { Enabled = true, CommandLine = "true" };
        plan.Items.Add(new PlanItem(source));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        Assert.False(Run(plan));
        Assert.Equal(ExecutionStatus.Warning, PlanStatus.Load(plan.ID).Mode);
    }

    // A real-time run stores a file written while it watches and marks a deleted one, until the engine is stopped.
    [Fact]
    public void RealTimeRunStoresNewFilesAndMarksDeletedOnesUntilStopped()
    {
        string folder, source = NewSource(out folder), a = Path.Combine(source, "a.txt");
        Directory.CreateDirectory(Path.Combine(source, "d"));
        File.WriteAllText(Path.Combine(source, "d", "x.txt"), "x");
        // A one-second instant backup interval makes the watcher's changes reach storage quickly
        // enough for the 30-second waits.
        EngineSettings.Instance.InstantBackupInterval = TimeSpan.FromSeconds(1);
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        plan.Items.Add(new PlanItem(source));
        plan.Schedule.Enabled = true;
        plan.Schedule.RecurType = RecurType.Realtime;
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var worker = new FileBackupWorker(plan);
        worker.SetLicenseBypassed(true);
        // A real-time Run keeps watching until interrupted, so it runs on a task while the test
        // changes files.
        Task<bool> run = Task.Run(() => worker.Run());
        HistoryDatabase history = new HistoryComparer(connection, true, false).B();

        // The initial pass must record a.txt before the test starts changing files.
        Assert.True(SpinWait.SpinUntil(() => history.GetFile(a) != null, 30000));
        File.WriteAllText(Path.Combine(source, "b.txt"), "bee");
        File.Delete(a);
        // b.txt must be recorded and a.txt marked deleted, not removed from history.
        Assert.True(SpinWait.SpinUntil(() => history.GetFile(Path.Combine(source, "b.txt")) != null
            && history.GetFile(a).DeletedDateUTC.HasValue, 30000));
        // A changed folder scans its files once, though "d.txt" comes between "d" and "d/y.txt" in plain string order.
        int scanned = PlanStatus.Load(plan.ID).ScannedFileCount;
        string d = Path.Combine(source, "d");
        File.WriteAllText(Path.Combine(d, "y.txt"), "y");
        File.WriteAllText(Path.Combine(source, "d.txt"), "dot");
        // Touching the folder's write time marks d as changed so its files are scanned again.
        Directory.SetLastWriteTimeUtc(d, DateTime.UtcNow);
        Assert.True(SpinWait.SpinUntil(() => history.GetFile(Path.Combine(d, "y.txt")) != null
            && history.GetFile(Path.Combine(source, "d.txt")) != null, 30000));
        worker.Interrupt(EngineInterruptedReason.Manual);
        Assert.True(run.Wait(30000));
        worker.Dispose(); // drops its progress handler, which would cancel later runs of this process
        // x.txt and y.txt inside d plus the new d.txt make 3 more scans; scanning d twice would
        // raise the count beyond that.
        Assert.Equal(scanned + 3, PlanStatus.Load(plan.ID).ScannedFileCount);
        // "first" stays in storage though a.txt was deleted at the source, since the deletion is
        // only marked.
        Assert.Equal(new[] { "bee", "dot", "first", "x", "y" }, StoredContents(Path.Combine(folder, "storage", source.TrimStart('/'))));
    }

    // A stop or schedule stop that arrives while the plan is paused releases the workers waiting for the resume.
    [Theory]
    [InlineData(true, false)]
    [InlineData(false, true)]
    public void StopWhilePausedReleasesTheWaitingWorkers(bool forceInterrupt, bool bySchedule)
    {
        string folder, source = NewSource(out folder);
        var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = connection.ID.ToString() };
        plan.Items.Add(new PlanItem(source));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        var worker = new HookedWorker(plan);

        // The paused flag makes WaitIfPaused block, which the 500 ms wait below confirms.
        worker.Flag(new PlanFlag(plan.ID) { PlanFolder = EngineSettings.DefaultSettingsFolder, Paused = true });
        Task waiting = Task.Run(() => worker.WaitIfPaused(null));
        Assert.False(waiting.Wait(500));
        // The second flag carries either a forced interrupt or a schedule stop; either must
        // release the waiting task within 10 seconds.
        worker.Flag(new PlanFlag(plan.ID) { PlanFolder = EngineSettings.DefaultSettingsFolder, ForceInterrupt = forceInterrupt, InterruptBySchedule = bySchedule });
        Assert.True(waiting.Wait(10000));
    }

    [Fact]
    public void HybridRunStoresTheFilesOnBothAccounts()
    {
        string source;
        FileSystemConnection local, cloud;
        Plan plan = HybridPlan(out source, out local, out cloud);

        Assert.True(Run(plan));
        // The flag is reset after the run so later tests in this process start with it off.
        AdvancedOptions.Instance.DoNotDecompressDecrypt = false; // the copy pass sets it for the rest of the process
        // The same single file "first" must be stored on both the local account and the hybrid
        // copy.
        Assert.Equal(new[] { "first" }, StoredContents(Path.Combine(local.RootPath, source.TrimStart('/'))));
        Assert.Equal(new[] { "first" }, StoredContents(Path.Combine(cloud.RootPath, source.TrimStart('/'))));
    }

    // A hybrid run stopped by hand before its upload manager exists ends as Canceled, not as an error.
    [Fact]
    public void HybridRunStoppedWhilePreparingEndsCanceled()
    {
        Plan plan = HybridPlan(out _, out _, out _);
        var worker = new HookedWorker(plan);
        // The hook interrupts by hand right after PrepareBackup, which the test comment above
        // places before the upload manager exists.
        worker.Prepared = () => worker.Interrupt(EngineInterruptedReason.Manual);
        worker.SetLicenseBypassed(true);

        Assert.False(worker.Run());
        worker.Dispose(); // drops its progress handler, which would cancel later runs of this process
        Assert.Equal(ExecutionStatus.Canceled, PlanStatus.Load(plan.ID).Mode);
    }

    // A GFS run stores into its job's connection, and keeps the copies the plan's version retention would drop.
    [Fact]
    public void GfsJobKeepsItsCopiesOnItsConnection()
    {
        string folder, source = NewSource(out folder), file = Path.Combine(source, "a.txt");
        // RetentionNumberOfVersions 1 would leave one copy per file, which the weekly job must not
        // apply.
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", IsGFS = true, RetentionNumberOfVersions = 1 };
        // Each job gets its own folder account, so the stored contents show which job's connection
        // each run used.
        foreach (string job in new[] { "plan", "weekly", "monthly" })
        {
            var connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, job) };
            EngineSettings.Instance.Accounts.Add(connection);
            plan.Jobs.Add(new GFSJob { Name = job, ConnectionID = connection.ID.ToString() });
        }
        // The plan's own connection is the "plan" job's, whose folder must never be created by
        // these job runs.
        plan.ConnectionID = plan.Jobs[0].ConnectionID;
        plan.Items.Add(new PlanItem(source));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);

        Assert.True(Run(plan, "weekly"));
        File.WriteAllText(file, "second");
        File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(1));
        Assert.True(Run(plan, "weekly"));
        Assert.True(Run(plan, "monthly"));
        // The two weekly runs keep both versions of a.txt despite the retention of one version.
        Assert.Equal(new[] { "first", "second" }, StoredContents(Path.Combine(folder, "weekly", source.TrimStart('/'))));
        // The monthly job ran once, after the change, so it only has "second".
        Assert.Equal(new[] { "second" }, StoredContents(Path.Combine(folder, "monthly", source.TrimStart('/'))));
        Assert.False(Directory.Exists(Path.Combine(folder, "plan")));
    }

    /// <summary>A plan of a new source folder stored on a local folder account, with a second one as its hybrid copy.</summary>
    private static Plan HybridPlan(out string source, out FileSystemConnection local, out FileSystemConnection cloud)
    {
        string folder;
        source = NewSource(out folder);
        local = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "local") };
        cloud = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "cloud") };
        EngineSettings.Instance.Accounts.Add(local);
        EngineSettings.Instance.Accounts.Add(cloud);
        var plan = new Plan { ID = Guid.NewGuid(), Name = "Files", ConnectionID = local.ID.ToString(), HybridID = cloud.ID.ToString() };
        plan.Items.Add(new PlanItem(source));
        TordaFenLogger.LogFileName = LicenseValidator.GetPlanLogFileName(plan);
        return plan;
    }

    /// <summary>A file backup whose plan flags can be sent by the test, and that runs Prepared after PrepareBackup.</summary>
    private class HookedWorker : FileBackupWorker
    {
        /// <summary>
        /// Called after base.PrepareBackup when set; null means no extra step.
        /// </summary>
        public Action Prepared;

        public HookedWorker(Plan plan) : base(plan)
        {
        }

        public void Flag(PlanFlag flag)
        {
            // The flag is delivered through the same handler as real plan flag changes, with a
            // null sender.
            OnPlanFlagChanged(null, new Td(flag));
        }

        protected override void PrepareBackup()
        {
            base.PrepareBackup();
            if (Prepared != null)
            {
                Prepared();
            }
        }
    }

    /// <summary>
    /// Same as Run(plan) but sets which GFS job the worker stores for.
    /// </summary>
    private static bool Run(Plan plan, string gfsJob)
    {
        var worker = new FileBackupWorker(plan) { GfsJobName = gfsJob };
        worker.SetLicenseBypassed(true);
        return worker.Run();
    }

    /// <summary>A new folder holding a source folder with a.txt ("first") and the settings folder; returns the source.</summary>
    private static string NewSource(out string folder)
    {
        folder = Path.Combine(Path.GetTempPath(), "filebackup-" + Guid.NewGuid().ToString("N"));
        string source = Path.Combine(folder, "source");
        Directory.CreateDirectory(source);
        File.WriteAllText(Path.Combine(source, "a.txt"), "first");
        EngineSettings.DefaultSettingsFolder = Path.Combine(folder, "settings");
        return source;
    }

    /// <summary>
    /// Runs one backup of the plan with the license check bypassed and returns the worker's result.
    /// </summary>
    private static bool Run(Plan plan)
    {
        var worker = new FileBackupWorker(plan);
        worker.SetLicenseBypassed(true);
        return worker.Run();
    }

    private static string[] StoredContents(string storage)
    {
        // Directory.GetFiles throws when the folder is missing, so a run that stored nothing fails
        // here rather than comparing empty lists.
        return Directory.GetFiles(storage, "*", SearchOption.AllDirectories).Select(File.ReadAllText).OrderBy(s => s).ToArray();
    }
}
