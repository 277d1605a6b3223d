/*
 * Checks which stored versions the file backup's retention pass would delete by seeding a history
 * with versions and calling BaseBackupTask's non-public GetDeleteFilesEnumerator and
 * EnqueueDeletes through reflection on a FileBackupWorker. The constructor gives each test a fresh
 * settings folder and folder account, so seeded histories never mix. AddVersions sets each
 * version's CompressedSize to its age in days, and VersionsToDelete reports items as
 * path@FileSize, so expected lists read as path plus age, such as "/docs/a.txt@40".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;
using Xunit;

public class HistoryRetentionTests
{
    private readonly FileSystemConnection connection;
    /// <summary>
    /// Built on this test's account; the seeding and the retention walk both use it.
    /// </summary>
    private readonly HistoryComparer history;

    public HistoryRetentionTests()
    {
        string folder = Path.Combine(Path.GetTempPath(), "retention-" + Guid.NewGuid().ToString("N"));
        // The settings folder is static, so each test's constructor repoints it before adding its
        // account.
        EngineSettings.DefaultSettingsFolder = folder;
        connection = new FileSystemConnection { ID = Guid.NewGuid(), RootPath = Path.Combine(folder, "storage") };
        EngineSettings.Instance.Accounts.Add(connection);
        history = new HistoryComparer(connection, true, false);
    }

    /// <summary>Records versions of one file stored the given days ago (oldest first); each size is its days.</summary>
    private void AddVersions(string historyPath, params int[] daysAgo)
    {
        foreach (int days in daysAgo)
        {
            // Each version's modify time is one day before its backup time, and its cloud path
            // ends in its age so versions stay distinct.
            history.B().AddVersion(new FileVersion
            {
                HistoryPath = historyPath,
                ModifyDateUTC = DateTime.UtcNow.AddDays(-days - 1),
                BackupDateUTC = DateTime.UtcNow.AddDays(-days),
                CompressedSize = days,
                CloudPath = historyPath + "/" + days
            });
        }
    }

    private Plan MakePlan(Action<Plan> retention)
    {
        var plan = new Plan { ID = Guid.NewGuid(), ConnectionID = connection.ID.ToString() };
        retention(plan);
        return plan;
    }

    /// <summary>The versions the file backup job's retention pass picks (BaseBackupTask.GetDeleteFilesEnumerator), as path@size (size = days ago).</summary>
    private List<string> VersionsToDelete(Action<Plan> retention)
    {
        Plan plan = MakePlan(retention);
        var worker = new FileBackupWorker(plan);
        // The method is non-public, so it is found by name with instance and non-public binding
        // flags.
        MethodInfo walk = typeof(BaseBackupTask).GetMethod("GetDeleteFilesEnumerator", BindingFlags.Instance | BindingFlags.NonPublic);
        var items = (IEnumerable<BrowseItem>)walk.Invoke(worker, new object[] { history, plan });
        // Sorting makes the comparison independent of the order the walk yields items.
        return items.Select(i => i.HistoryPath + "@" + i.FileSize).OrderBy(s => s).ToList();
    }

    /// <summary>A folder account that batches its deletes as a cloud one does: each version is 600 delete tasks.</summary>
    private class BatchingConnection : FileSystemConnection
    {
        /// <summary>
        /// Claiming multi-delete support sends deletes through the batching path of EnqueueDeletes.
        /// </summary>
        public override bool IsSupportMultiDelete
        {
            get { return true; }
        }

        public override CommandArgs GetDeleteCommandEventArgs(BrowseItem item)
        {
            // Each version expands to 600 delete tasks named after its history path plus an index.
            return new CommandArgs(item, CommandType.Copy, Enumerable.Range(0, 600).Select(i => new FileRestoreTask(this, item.HistoryPath + i)).ToList());
        }
    }

    [Fact]
    public void DeletesVersionsOlderThanTheRetentionTimeButKeepsTheLastOne()
    {
        // With a 30-day limit a.txt's 60- and 40-day versions go, its 10-day one stays, and
        // only.txt's 90-day version stays as its last one.
        AddVersions("/docs/a.txt", 60, 40, 10);
        AddVersions("/docs/only.txt", 90);

        Assert.Equal(new[] { "/docs/a.txt@40", "/docs/a.txt@60" },
            VersionsToDelete(p => p.RetentionTime = TimeSpan.FromDays(30)));
        // The longest retention time (no limit) deletes nothing.
        Assert.Empty(VersionsToDelete(p => p.RetentionTime = TimeSpan.MaxValue));
    }

    // Two versions of 600 tasks each overflow the 1000-task batch: the second is sent in a batch of its own.
    [Fact]
    public void BatchedDeletesSendTheOverflowOfTheLastVersion()
    {
        var batching = new BatchingConnection { ID = Guid.NewGuid(), RootPath = connection.RootPath + "-batching" };
        var batchingHistory = new HistoryComparer(batching, true, false);
        // Only the 60- and 40-day versions fall outside 30 days, so two versions of 600 tasks each
        // are queued.
        foreach (int days in new[] { 60, 40, 10 })
        {
            batchingHistory.B().AddVersion(new FileVersion { HistoryPath = "/docs/a.txt", BackupDateUTC = DateTime.UtcNow.AddDays(-days), CloudPath = "/docs/a.txt/" + days });
        }
        Plan plan = MakePlan(p => p.RetentionTime = TimeSpan.FromDays(30));
        using (var args = new ProcessingArgs(batchingHistory.B()))
        {
            typeof(BaseBackupTask).GetMethod("EnqueueDeletes", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(new FileBackupWorker(plan), new object[] { args, batchingHistory, plan });
            // DeleteCount of 2 shows the 1200 tasks went out as two batches.
            Assert.Equal(2, args.DeleteCount);
        }
    }

    [Fact]
    public void DeletesTheLastVersionWhenThePlanSaysSo()
    {
        AddVersions("/docs/only.txt", 90);
        AddVersions("/docs/new.txt", 1);

        // With RetentionDeleteLastVersion, only.txt's sole 90-day version goes, while new.txt at
        // one day is inside 30 days and stays.
        Assert.Equal(new[] { "/docs/only.txt@90" }, VersionsToDelete(p =>
        {
            p.RetentionTime = TimeSpan.FromDays(30);
            p.RetentionDeleteLastVersion = true;
        }));
    }

    [Fact]
    public void PurgesAFileDeletedAtTheSourceAfterTheDelay()
    {
        AddVersions("/docs/gone.txt", 20, 15);
        AddVersions("/docs/recent.txt", 5);
        history.B().MarkDeleted("/docs/gone.txt", DateTime.UtcNow.AddDays(-10));
        history.B().MarkDeleted("/docs/recent.txt", DateTime.UtcNow.AddDays(-2));

        // gone.txt was marked deleted 10 days ago, past the 7-day delay, so both its versions go;
        // recent.txt's mark is only 2 days old, so it stays.
        Assert.Equal(new[] { "/docs/gone.txt@15", "/docs/gone.txt@20" },
            VersionsToDelete(p => p.RetentionDelay = TimeSpan.FromDays(7)));
    }
}
