/*
 * Keeps an ordered job queue for one plan and connection and runs it front to back on the calling
 * thread. Each finished job is sorted into failed, completed with errors, or clean. Restore
 * requests arrive as path selections or versions; each becomes a FileRestoreItem with a target
 * path, is counted in the PlanStatus when queued, and is reported again when it finishes. The
 * queue and both result lists share one lock, but jobs run outside it, so jobs can be added while
 * the queue is running. Cancel stops the queue permanently, because its flag is never reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Utils.Report;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Runs a queue of jobs (uploads, downloads, restore steps) against one connection and keeps
    /// the failed ones. The decompiled callers use several names for the same member: A/Add/
    /// AddStream/Enqueue/Execute(job) add a job, n/Run/RunAll/Execute()/Wait run the queue, h/
    /// GetFailedJobs return the failures; one body each, the other names forward.
    /// </summary>
    public class BlockLevelUploader : IDisposable
    {
        /// <summary>
        /// Guards the queue, both result lists and the cancel flag; it is never held while a job
        /// runs.
        /// </summary>
        private readonly object _sync = new object();
        private readonly List<IJob> _queue = new List<IJob>();
        /// <summary>
        /// Holds jobs that threw, ended Failed or Error, or were not a BackupItem at all.
        /// </summary>
        private readonly List<IJob> _failed = new List<IJob>();
        /// <summary>
        /// Holds jobs that ended Done_with_errors or Warning; these are never also in _failed.
        /// </summary>
        private readonly List<IJob> _completedWithErrors = new List<IJob>();
        private EventHandler<ProgressEventArgs> _progress;
        /// <summary>
        /// Set only by Cancel and never cleared, so every Run after a cancel returns at once.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Gates IsLimitExceeded only; IsQuotaExceeded reads _limitExceeded without it.
        /// </summary>
        private bool _checkLimit = true;
        private bool _failOnLimitExceeded = true;
        private bool _limitExceeded;
        /// <summary>
        /// Both limits start at long.MaxValue and change only through their setters and the methods
        /// that forward to them.
        /// </summary>
        private long _restoreAvailable = long.MaxValue;
        private long _restoreLimit = long.MaxValue;
        /// <summary>
        /// Counts every job ever added; running or cancelling never lowers it, so it is not the
        /// number still waiting.
        /// </summary>
        private int _count;

        public BlockLevelUploader(Guid planId, BaseConnection connection)
        {
            PlanId = planId;
            Connection = connection;
        }

        public Guid PlanId { get; private set; }

        public BaseConnection Connection { get; private set; }

        public PlanStatus Status { get; private set; }

        public string PlanName { get; private set; }

        public string Destination { get; set; }

        public string DecryptionPassword { get; set; }

        public bool RestoreNTFSPermissions { get; set; }

        public bool RenameExistingFilesBeforeOverride { get; set; }

        public bool OnlyNewFiles { get; set; }

        public bool RestoreToOriginalLocation { get; set; }

        public bool SyncRequired { get; set; }

        public bool ShowNotificationWhenBandwidthLimitExceeds { get; set; }

        public DateTime PointInTime { get; set; }

        public bool UseBackupDate { get; set; }

        public bool RestoreFromPointInTime { get; set; }

        public bool RestoreDeletedFiles { get; set; }

        public bool SkipExistingFiles { get; set; }

        public bool DownloadWithRetry { get; private set; }

        public int ProgressStart { get; private set; }

        public int ProgressEnd { get; private set; } = 100;

        public bool IsFileToRestoreMissing { get; set; }

        public string RestorePointMissingError { get; private set; }

        public bool ExistingFilesSkipped { get; private set; }

        public bool IsQuotaExceeded
        {
            get { return _limitExceeded; }
        }

        public int Count
        {
            get { return _count; }
        }

        public int FailedFilesCount
        {
            // Counts failed jobs of any kind, not only file restores, and reads under the lock so
            // it is consistent with a running queue.
            get { lock (_sync) { return _failed.Count; } }
        }

        public IJob[] CompletedWithErrors
        {
            // Returns a copy taken under the lock, so callers can enumerate it while jobs keep
            // finishing.
            get { lock (_sync) { return _completedWithErrors.ToArray(); } }
        }

        public void Add(IJob job)
        {
            lock (_sync)
            {
                _queue.Add(job);
                _count++;
            }
        }

        /// <summary>Adds a job before the others when priority is 0.</summary>
        public void Add(IJob job, int priority)
        {
            lock (_sync)
            {
                // Clamps the index to the queue. With 3 jobs queued, priority 0 or less goes to
                // index 0, priority 2 to index 2, and priority 5 to index 3 (the end).
                _queue.Insert(priority <= 0 ? 0 : Math.Min(priority, _queue.Count), job);
                _count++;
            }
        }

        /// <summary>
        /// Queues the restore of the files at or under each selected path: of each file the version
        /// of the point in time (by backup date with UseBackupDate, else by modify date) when
        /// RestoreFromPointInTime, else the latest. A file deleted by then is left out unless
        /// RestoreDeletedFiles; a path with no files in the history marks the file missing, one with
        /// no version at or before the point in time the restore point missing.
        /// </summary>
        public void Add(PathSelection selection)
        {
            // Null means no point in time, and every filter below then accepts all versions.
            // Example: versions dated 10, 20 and 30 with the point at 25 give version 20; with no
            // point they give version 30.
            DateTime? at = RestoreFromPointInTime ? PointInTime.ToUniversalTime() : (DateTime?)null;
            Func<BackupVersion, DateTime> date = v => UseBackupDate ? v.BackupDateUTC : v.ModifyDateUTC;
            foreach (string path in selection.Paths)
            {
                List<BackupFileEntry> files = selection.Comparer.FilesUnder(path);
                // A path with no entries reports a missing file; the loop below then has nothing
                // to queue for it.
                if (files.Count == 0)
                {
                    Missing(path);
                }
                else if (at != null && !files.Any(f => f.Versions.Any(v => date(v) <= at)))
                {
                    // Overwritten for each path that has no match, so only the last such path is
                    // kept, and nothing here ever clears it.
                    RestorePointMissingError = string.Format(LocalizedStrings.Messages.RestorePointNotFound, path);
                }
                foreach (BackupFileEntry file in files)
                {
                    // Deleted files are skipped unless RestoreDeletedFiles is set. With a point in
                    // time, only files deleted at or before it are skipped, so a file deleted
                    // afterwards is still restored as it was at that point.
                    if (file.DeletedDateUTC.HasValue && !RestoreDeletedFiles && (at == null || file.DeletedDateUTC <= at))
                    {
                        continue;
                    }
                    // Sorting by the same date used for filtering makes LastOrDefault the newest
                    // qualifying version; null means none qualifies and nothing is queued.
                    BackupVersion version = file.Versions.Where(v => at == null || date(v) <= at).OrderBy(date).LastOrDefault();
                    if (version != null)
                    {
                        Restore(version);
                    }
                }
            }
        }

        /// <summary>Queues the restore of the given versions.</summary>
        public void Add(IEnumerable<BackupVersion> versions)
        {
            foreach (BackupVersion version in versions)
            {
                Restore(version);
            }
        }

        public void AddBddfInfo(IEnumerable<BackupVersionBase> versions)
        {
            // OfType silently drops records that are not BackupVersion, such as folder or file
            // entries.
            Add(versions.OfType<BackupVersion>());
        }

        /// <summary>Queues the restore of a system image part into the destination folder under its own name.</summary>
        public void AddBddfInfo(BackupVersionBase version, string destination, string historyType)
        {
            // The cast throws InvalidCastException for any other record type. The target keeps
            // only the file name, so the part lands directly in the destination folder.
            var file = (BackupVersion)version;
            Add(new FileRestoreItem(this, file, System.IO.Path.Combine(destination, System.IO.Path.GetFileName(file.HistoryPath))));
        }

        /// <summary>
        /// Where a file is restored: its source path under Destination, or the source path itself
        /// with RestoreToOriginalLocation or no destination ("/C/a" is "C:\\a" on Windows).
        /// </summary>
        private string TargetOf(string historyPath)
        {
            // Example: "/C/a/b.txt" becomes "C/a/b.txt". With Destination "D:\R" the result is
            // "D:\R\C\a\b.txt"; without one, on Windows, the first letter gets a colon:
            // "C:\a\b.txt".
            string relative = historyPath.TrimStart('/');
            if (!RestoreToOriginalLocation && !string.IsNullOrEmpty(Destination))
            {
                return System.IO.Path.Combine(Destination, relative.Replace('/', System.IO.Path.DirectorySeparatorChar));
            }
            return System.IO.Path.DirectorySeparatorChar == '\\'
                ? relative.Substring(0, 1) + ":" + relative.Substring(1).Replace('/', '\\')
                : "/" + relative;
        }

        private void Restore(BackupVersion version)
        {
            var item = new FileRestoreItem(this, version, TargetOf(version.HistoryPath));
            // The totals are raised when the job is queued, not when it runs, so the status shows
            // the whole restore before any download starts.
            if (Status != null)
            {
                Status.ScannedFileCount++;
                Status.ScannedFileSize += item.FileSize;
                Status.FileCount++;
                Status.DataSize += item.FileSize;
            }
            Add(item);
        }

        private void Missing(string path)
        {
            IsFileToRestoreMissing = true;
            // Reported as a download of size 0, stamped with local time rather than UTC.
            ErrorReporter.AddOperationResult(new OperationReport(Connection, Properties.Resources.strErrorFileDoesNotExistOnStorage,
                OperationTypes.Download, path, 0, PlanId, DateTime.Now, 0));
        }

        /// <summary>
        /// Counts a finished restore in the status and reports it (a download, with the error when it
        /// failed, under the version's history path and modify date, which a restart of the failed
        /// files looks up again); a skipped existing file is only counted.
        /// </summary>
        private void Restored(FileRestoreItem item, bool failed)
        {
            if (item.Skipped)
            {
                // Set only when SkipExistingFiles is on; once true, it stays true for later items.
                ExistingFilesSkipped |= SkipExistingFiles;
                if (Status != null)
                {
                    Status.ExistingFilesSkipCount++;
                }
                return;
            }
            if (Status != null)
            {
                if (failed)
                {
                    Status.FailedFileCount++;
                    Status.FailedDataSize += item.FileSize;
                }
                else
                {
                    Status.UploadedFileCount++;
                    Status.UploadedFileSize += item.FileSize;
                }
                Status.LastFile = item.Name;
            }
            // The report carries the version's modify date rather than the finish time.
            ErrorReporter.AddOperationResult(new OperationReport(Connection, failed ? item.Error.Message : null,
                OperationTypes.Download, item.HistoryPath, item.FileSize, PlanId, item.Version.ModifyDateUTC, 0));
        }

        public void A(IJob job, int priority)
        {
            Add(job, priority);
        }

        public void AddDownloader(IJob job)
        {
            Add(job);
        }

        public void Enqueue(IJob job)
        {
            Add(job);
        }

        public void Execute(IJob job)
        {
            // Runs the whole queue, not just this job, so any jobs queued earlier run first.
            Add(job);
            Run();
        }

        /// <summary>Runs every queued job in order; a job that throws is recorded as failed.</summary>
        public void Run()
        {
            while (true)
            {
                IJob job;
                lock (_sync)
                {
                    // Checked before every job, so a Cancel from another thread stops the loop
                    // after the current job.
                    if (_queue.Count == 0 || _cancelled)
                    {
                        return;
                    }
                    // The job is taken under the lock but run outside it, so Add and Cancel are
                    // never blocked by a long transfer.
                    job = _queue[0];
                    _queue.RemoveAt(0);
                }
                RunJob(job);
            }
        }

        private void RunJob(IJob job)
        {
            var item = job as BackupItem;
            try
            {
                if (item == null)
                {
                    // A job that is not a BackupItem ends up in _failed with no Complete call, no
                    // report and no progress event.
                    throw new NotSupportedException(job == null ? "null job" : job.GetType().Name);
                }
                item.Execute();
                // A job that already completed itself keeps its own status; only a job that did
                // not is marked Done.
                if (!item.IsCompleted)
                {
                    item.Complete(OperationStatus.Done);
                }
            }
            catch (Exception ex)
            {
                if (item != null)
                {
                    // The exception is passed to Complete, which is where Restored later reads
                    // item.Error for its report message.
                    item.Complete(OperationStatus.Failed, ex);
                }
            }
            // Only Failed and Error count as failures; Done_with_errors and Warning are sorted
            // into the second list below.
            bool failed = item == null || item.Status == OperationStatus.Failed || item.Status == OperationStatus.Error;
            if (item is FileRestoreItem)
            {
                Restored((FileRestoreItem)item, failed);
            }
            if (failed)
            {
                lock (_sync)
                {
                    _failed.Add(job);
                }
            }
            else if (item.Status == OperationStatus.Done_with_errors || item.Status == OperationStatus.Warning)
            {
                lock (_sync)
                {
                    _completedWithErrors.Add(job);
                }
            }
            if (item != null && _progress != null)
            {
                // Raised outside the lock for every BackupItem, whatever its outcome.
                _progress(this, new ProgressEventArgs(item));
            }
        }

        public void RunAll()
        {
            Run();
        }

        public void Execute()
        {
            Run();
        }

        public void Wait()
        {
            Run();
        }

        public void Flush()
        {
            Run();
        }

        public IJob[] GetFailedJobs()
        {
            lock (_sync)
            {
                return _failed.ToArray();
            }
        }

        public void A(EventHandler<ProgressEventArgs> handler)
        {
            _progress += handler;
        }

        public void SetStatus(PlanStatus status)
        {
            Status = status;
        }

        public void A(PlanStatus status)
        {
            SetStatus(status);
        }

        public void SetFileAttributesFilter(PlanStatus status)
        {
            // Assigns the same Status field as SetStatus.
            Status = status;
        }

        public void SetPlanName(string name)
        {
            PlanName = name;
        }

        public void SetDestination(string destination)
        {
            Destination = destination;
        }

        public void SetEncryptionPassword(string password)
        {
            DecryptionPassword = password;
        }

        public void B(string password)
        {
            SetEncryptionPassword(password);
        }

        public void SetRestoreNtfsPermissions(bool value)
        {
            RestoreNTFSPermissions = value;
        }

        public void A(bool restoreNtfsPermissions)
        {
            SetRestoreNtfsPermissions(restoreNtfsPermissions);
        }

        public void SetDownloadWithRetry(bool value)
        {
            DownloadWithRetry = value;
        }

        public void SetRestoreAvailable(long available)
        {
            _restoreAvailable = available;
        }

        public void SetBaseLimit(long available)
        {
            SetRestoreAvailable(available);
        }

        public void SetPlan(long available)
        {
            SetRestoreAvailable(available);
        }

        public void A(long available)
        {
            SetRestoreAvailable(available);
        }

        public void SetRestoreLimit(long limit)
        {
            _restoreLimit = limit;
        }

        public void SetBandwidthLimit(long limit)
        {
            SetRestoreLimit(limit);
        }

        public void a(long limit)
        {
            SetRestoreLimit(limit);
        }

        public void SetCheckLimit(bool check)
        {
            _checkLimit = check;
        }

        public void SetLimitIsSet(bool check)
        {
            SetCheckLimit(check);
        }

        public void SetFailOnLimitExceeded(bool fail)
        {
            _failOnLimitExceeded = fail;
        }

        public void c(bool fail)
        {
            SetFailOnLimitExceeded(fail);
        }

        public bool IsLimitExceeded()
        {
            // False whenever limit checking is turned off, even if the limit was exceeded.
            return _checkLimit && _limitExceeded;
        }

        public bool IsRestoreLimitExceeded()
        {
            return IsLimitExceeded();
        }

        public bool G()
        {
            return IsLimitExceeded();
        }

        public void SetProgressStart(int percent)
        {
            ProgressStart = percent;
        }

        public void SetProgressEnd(int percent)
        {
            ProgressEnd = percent;
        }

        public void Cancel()
        {
            lock (_sync)
            {
                _cancelled = true;
                // Jobs still waiting are dropped; a job already running finishes, and its result
                // is still recorded.
                _queue.Clear();
            }
        }

        public void Dispose()
        {
            // Only cancels; the connection is neither closed nor disposed here.
            Cancel();
        }
    }
}
