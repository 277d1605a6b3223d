using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// The upload manager of a run: a queue of backup items run one after another on a worker
    /// thread, with the run's counters and events. Complete() closes the input; the Wait methods
    /// return when every queued item ran. The history/commit members belong to the storage design.
    /// </summary>
    public class UploadQueue : IDisposable
    {
        private readonly object sync = new object();
        private readonly Queue<BackupItem> queue = new Queue<BackupItem>();
        private readonly List<BackupItem> operations = new List<BackupItem>();
        private readonly List<BackupItem> processed = new List<BackupItem>();
        private readonly ManualResetEvent resumed = new ManualResetEvent(true);
        private Thread worker;
        private bool completed;
        private bool stopped;
        private bool running;
        private bool busy;
        private RunCancelToken canceler;
        private DateTime lastRunTime = DateTime.MinValue;
        private string archiveFolder;

        private EventHandler idle;
        private ProcessEventHandler process;
        private EventHandler<ItemEventArgs> itemQueued;
        private EventHandler<OperationStateEventArgs> stateChanged;
        private EventHandler<ItemEventArgs> itemProcessed;
        private EventHandler<ItemEventArgs> itemCompleted;
        private EventHandler connectivityChanged;
        private EventHandler taskFinished;

        public UploadQueue(Guid planId, HistoryDatabase counter, PlanStatus status)
        {
            PlanId = planId;
            History = counter;
            Status = status;
            SkippedFileVersions = new List<FileVersion>();
            FilesOnly = true;
        }

        public UploadQueue(Guid planId, HistoryDatabase counter, PlanStatus status, bool isHybrid)
            : this(planId, counter, status)
        {
            IsHybrid = isHybrid;
        }

        public event EventHandler<ItemEventArgs> FileBackedUp;

        protected Guid PlanId { get; private set; }

        protected HistoryDatabase History { get; private set; }

        protected PlanStatus Status { get; private set; }

        protected bool IsHybrid { get; private set; }

        public Exception Error { get; protected set; }

        public bool FilesOnly { get; set; }

        public List<FileVersion> SkippedFileVersions { get; private set; }

        public int QueuedCount
        {
            get
            {
                lock (sync)
                {
                    return queue.Count;
                }
            }
        }

        protected bool ProcessInUseFiles { get; private set; }

        protected bool TestMode { get; private set; }

        protected bool AutoCommit { get; private set; } = true;

        public void SetCanceler(RunCancelToken cancel)
        {
            canceler = cancel;
        }

        public void SetProcessInUseFiles(bool value)
        {
            ProcessInUseFiles = value;
        }

        public void SetTestMode(bool value)
        {
            TestMode = value;
        }

        public void SetAutoCommit(bool value)
        {
            AutoCommit = value;
        }

        public void AddIdleHandler(EventHandler handler)
        {
            idle += handler;
        }

        public void AddProcessHandler(ProcessEventHandler handler)
        {
            process += handler;
        }

        public void AddItemHandler(EventHandler<ItemEventArgs> handler)
        {
            itemQueued += handler;
        }

        public void RemoveItemHandler(EventHandler<ItemEventArgs> handler)
        {
            itemQueued -= handler;
        }

        public void AddStateHandler(EventHandler<OperationStateEventArgs> handler)
        {
            stateChanged += handler;
        }

        public void RemoveStateHandler(EventHandler<OperationStateEventArgs> handler)
        {
            stateChanged -= handler;
        }

        public void AddItemProcessedHandler(EventHandler<ItemEventArgs> handler)
        {
            itemProcessed += handler;
        }

        public void AddItemCompletedHandler(EventHandler<ItemEventArgs> handler)
        {
            itemCompleted += handler;
        }

        public void AddConnectivityChangedHandler(EventHandler handler)
        {
            connectivityChanged += handler;
        }

        public void AddTaskFinishedHandler(EventHandler handler)
        {
            taskFinished += handler;
        }

        public List<BackupItem> GetOperations()
        {
            return operations;
        }

        public IEnumerable<BackupItem> GetItems()
        {
            lock (sync)
            {
                return operations.ToList();
            }
        }

        public IEnumerable<BackupItem> GetProcessedItems()
        {
            lock (sync)
            {
                return processed.ToList();
            }
        }

        public int GetFileCount()
        {
            lock (sync)
            {
                return operations.Count;
            }
        }

        public long GetTotalBytes()
        {
            lock (sync)
            {
                return operations.Sum(i => i.FileSize);
            }
        }

        public Exception GetError()
        {
            return Error;
        }

        public DateTime GetLastRunTime()
        {
            return lastRunTime;
        }

        public void AddItem(BackupItem item)
        {
            Enqueue(item);
        }

        public void Enqueue(BackupItem item)
        {
            if (item == null)
            {
                return;
            }

            lock (sync)
            {
                operations.Add(item);
                queue.Enqueue(item);
                Monitor.PulseAll(sync);
            }

            EventHandler<ItemEventArgs> handler = itemQueued;
            if (handler != null)
            {
                handler(this, new ItemEventArgs(item));
            }

            Start();
        }

        /// <summary>Starts the worker thread if it is not running.</summary>
        public void Start()
        {
            lock (sync)
            {
                stopped = false;
                if (worker != null && worker.IsAlive)
                {
                    return;
                }

                worker = new Thread(Run) { IsBackground = true, Name = "Upload manager" };
                running = true;
                worker.Start();
            }
        }

        /// <summary>No more items come; the worker ends when the queue is empty.</summary>
        public void Complete()
        {
            lock (sync)
            {
                completed = true;
                Monitor.PulseAll(sync);
            }
        }

        public void Stop()
        {
            lock (sync)
            {
                stopped = true;
                queue.Clear();
                Monitor.PulseAll(sync);
            }

            resumed.Set();
        }

        public void Pause()
        {
            resumed.Reset();
        }

        public void Resume()
        {
            resumed.Set();
        }

        /// <summary>Forgets the queued and processed items so the session can be reused; a new pass counts as its last run.</summary>
        public void Reset()
        {
            lock (sync)
            {
                lastRunTime = DateTime.Now;
                queue.Clear();
                operations.Clear();
                processed.Clear();
                completed = false;
                Error = null;
            }
        }

        public void WaitForResult()
        {
            Complete();
            WaitForCompletion();
        }

        public void Wait()
        {
            WaitForCompletion();
        }

        public void WaitForUploads()
        {
            WaitForCompletion();
        }

        /// <summary>Waits until the queue is empty and no item is running.</summary>
        public void WaitForCompletion()
        {
            lock (sync)
            {
                while (!stopped && (queue.Count > 0 || busy))
                {
                    Monitor.Wait(sync, 200);
                }
            }
        }

        public void Flush()
        {
            WaitForCompletion();
        }

        public void PopulateOperations()
        {
            Complete();
        }

        public void FinishJobRequest()
        {
            Complete();
        }

        public void CancelJobRequestByException()
        {
            Stop();
        }

        public bool TryGetNextCheckTime(out DateTime nextCheckTime)
        {
            nextCheckTime = DateTime.MaxValue;
            return false;
        }

        public void SetUploadedBytes(long uploadedBytes)
        {
            if (Status != null)
            {
                Status.UploadedFileSize = uploadedBytes;
            }
        }

        public void UseInProcessFields(bool value)
        {
            FilesOnly = value;
        }

        public void SaveAsLog(bool value)
        {
            FilesOnly = value;
        }

        public void AddMessageFile(bool value)
        {
            FilesOnly = value;
        }

        /// <summary>The history records each version as it is stored: there is no transaction to open.</summary>
        public void Begin()
        {
        }

        /// <summary>Versions are recorded as each item runs: a commit has nothing to open.</summary>
        public void BeginCommit()
        {
        }

        /// <summary>Waits until the items handed so far are stored and recorded.</summary>
        public void Commit()
        {
            WaitForCompletion();
        }

        /// <summary>The history database is written at once: nothing is left to save.</summary>
        public void Save()
        {
        }

        /// <summary>Ends the backup transaction once the queued items ran.</summary>
        public virtual void CompleteBackup()
        {
            WaitForCompletion();
        }

        /// <summary>The history is the account's local database, written as each version is recorded: waits for the queued items.</summary>
        public void UploadHistory()
        {
            WaitForCompletion();
        }

        /// <summary>Waits until the items handed so far are processed: each records its own history row.</summary>
        public void SaveHistory()
        {
            WaitForCompletion();
        }

        /// <summary>The history database is opened for each write, so nothing stays open: waits like SaveHistory.</summary>
        public void ReopenMetadataConnection()
        {
            WaitForCompletion();
        }

        /// <summary>The settings files go through the queue like any item: nothing to open first.</summary>
        public void BeginSettingsUpload()
        {
        }

        /// <summary>Waits until the settings files handed so far are uploaded.</summary>
        public void EndSettingsUpload()
        {
            WaitForCompletion();
        }

        /// <summary>Uploads go straight from the local files: there is no temp folder to remove.</summary>
        public void RemoveTempFolder()
        {
        }

        /// <summary>Waits until the items handed so far are processed.</summary>
        public void PrepareProcessTables()
        {
            WaitForCompletion();
        }

        /// <summary>Archive mode: the versions this session stores go under the bunch's folder (/bunch name/history path).</summary>
        public void Setup(BaseConnection connection, IBackupFileSettings settings, string cloudDestPath, string bunchName,
            string cloudFileName, int prevFullBackupFileVersion, int rollingBackupVersion, int maxVersion,
            SqliteCache dedupCache, FileBackupStream fileStream, object reserved)
        {
            archiveFolder = "/" + bunchName;
        }

        /// <summary>
        /// Retention step of archive and GFS runs, which skip the version deletes: their stored
        /// copies are all kept, so there is nothing to let go.
        /// </summary>
        public void Cleanup()
        {
        }

        public void Dispose()
        {
            Stop();
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        protected void OnConnectivityChanged()
        {
            EventHandler handler = connectivityChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void OnProcessMessage(ProcessEventArgs e)
        {
            ProcessEventHandler handler = process;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnStateChanged(OperationStateEventArgs e)
        {
            EventHandler<OperationStateEventArgs> handler = stateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void Run()
        {
            try
            {
                while (true)
                {
                    BackupItem item;
                    lock (sync)
                    {
                        if (queue.Count == 0 && busy)
                        {
                            busy = false;
                            Monitor.PulseAll(sync);
                            RaiseIdle();
                        }

                        while (queue.Count == 0 && !completed && !stopped)
                        {
                            Monitor.Wait(sync, 200);
                        }

                        if (stopped || queue.Count == 0)
                        {
                            return;
                        }

                        item = queue.Dequeue();
                        busy = true;
                    }

                    resumed.WaitOne();
                    try
                    {
                        RunItem(item);
                    }
                    catch (Exception ex)
                    {
                        // A failing item handler fails the session instead of ending its thread (and the process).
                        Error = Error ?? ex;
                    }
                }
            }
            finally
            {
                lock (sync)
                {
                    busy = false;
                    running = false;
                    Monitor.PulseAll(sync);
                }

                EventHandler handler = taskFinished;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        private void RunItem(BackupItem item)
        {
            lastRunTime = DateTime.Now;
            if (archiveFolder != null && item is BackupFileWriter)
            {
                ((BackupFileWriter)item).CloudLocation = archiveFolder;
            }
            if (item.Status == OperationStatus.Pending)
            {
                try
                {
                    item.Execute();
                    if (item.Status == OperationStatus.Pending)
                    {
                        item.Complete(OperationStatus.Done);
                    }
                }
                catch (Exception ex)
                {
                    item.Complete(OperationStatus.Failed, ex);
                    Error = Error ?? ex;
                }
            }

            lock (sync)
            {
                processed.Add(item);
            }

            ItemEventArgs args = new ItemEventArgs(item);
            EventHandler<ItemEventArgs> handler = itemProcessed;
            if (handler != null)
            {
                handler(this, args);
            }

            handler = itemCompleted;
            if (handler != null)
            {
                handler(this, args);
            }

            if (item is BackupFileWriter && PlanId != Guid.Empty)
            {
                CountAndReport(item);
            }

            if (item.Status == OperationStatus.Done)
            {
                handler = FileBackedUp;
                if (handler != null)
                {
                    handler(this, args);
                }
            }
        }

        /// <summary>Counts a run's file upload in the status and logs it for the run's reports.</summary>
        private void CountAndReport(BackupItem item)
        {
            if (item.Status == OperationStatus.Done || item.Status == OperationStatus.Succeed)
            {
                Status.UploadedFileCount++;
                Status.UploadedFileSize += item.FileSize;
            }
            else
            {
                Status.FailedFileCount++;
                Status.FailedDataSize += item.FileSize;
            }
            ErrorReporter.Report(new OperationReport(item) { PlanId = PlanId });
        }

        private void RaiseIdle()
        {
            EventHandler handler = idle;
            if (handler != null)
            {
                ThreadPool.QueueUserWorkItem(_ => handler(this, EventArgs.Empty));
            }
        }
    }
}
