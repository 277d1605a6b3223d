/*
 * Base of the scanners and uploaders. It keeps the settings, account context, file index, plan id,
 * cancel token and status that a subclass works on, plus the counters the engines read back after
 * a run. Pause, Resume, Cancel and Dispose all act on one manual-reset event that WaitIfPaused
 * blocks on. Handlers go into private delegates through the Add...Handler methods and are fired by
 * Raise and the On... methods. Wrapper methods such as Start, Add, Enqueue, AddUploadTask and
 * Upload forward to the virtual Scan, UploadFile, BackupFile and A overloads.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Common part of the scanners and uploaders: the settings and history they work with, the
    /// counters the engines read after a run, pause/cancel, and the events that hand found items
    /// to the upload manager. Scanning and uploading themselves belong to the storage design.
    /// </summary>
    public class BackupFileUploader : IDisposable
    {
        /// <summary>
        /// Starts signalled, so WaitIfPaused does not block before the first Pause. Pause resets
        /// it; Resume, Cancel and Dispose set it again.
        /// </summary>
        private readonly ManualResetEvent resumed = new ManualResetEvent(true);
        /// <summary>
        /// These delegates can be reached only through the Add...Handler methods and are fired by
        /// Raise, OnVersionRecorded and OnRansomwareFound.
        /// </summary>
        private EventHandler<EventArgs<BackupItem>> itemProcessed;
        private EventHandler<EventArgs<BackupItem>> itemFound;
        private EventHandler<EventArgs<BackupItem>> itemRequested;
        private EventHandler<EventArgs<BackupItem>> itemQueued;
        private EventHandler<EventArgs<BackupItem>> fileProcessed;
        private EventHandler<EventArgs<BackupItem>> fileUploaded;
        private EventHandler<EventArgs<FileVersionRecord>> versionRecorded;
        private EventHandler<RansomwareEventArgs> ransomware;

        /// <summary>
        /// Both lists are created here and the other constructor chains to this one, so
        /// MissingPaths and History are never null.
        /// </summary>
        protected BackupFileUploader()
        {
            MissingPaths = new List<string>();
            History = new ParentIdHistory();
        }

        /// <summary>
        /// Stores the collaborators without null checks; GetConnection copes with a null Context.
        /// </summary>
        protected BackupFileUploader(IBackupFileSettings settings, AccountContext context, FileIndex index, Guid planId,
            RunCancelToken cancel, PlanStatus status)
            : this()
        {
            Settings = settings;
            Context = context;
            Index = index;
            PlanId = planId;
            CancelToken = cancel;
            Status = status;
        }

        /// <summary>
        /// Raised by OnCompleted.
        /// </summary>
        public event EventHandler Completed;

        /// <summary>
        /// Raised by Pause after the event is reset, so handlers run while waiters are already
        /// held.
        /// </summary>
        public event EventHandler WaitRequested;

        /// <summary>Raised when a storage optimisation pass finished.</summary>
        public event EventHandler OptimizationComplete;

        /// <summary>
        /// Fired, like AllPartsUploaded, only by Raise with processed set.
        /// </summary>
        public event EventHandler<EventArgs<BackupItem>> UploadFileProgress;

        public event EventHandler<EventArgs<BackupItem>> AllPartsUploaded;

        protected IBackupFileSettings Settings { get; private set; }

        protected AccountContext Context { get; private set; }

        protected FileIndex Index { get; private set; }

        protected Guid PlanId { get; private set; }

        protected RunCancelToken CancelToken { get; private set; }

        protected PlanStatus Status { get; private set; }

        protected bool HybridMode { get; private set; }

        /// <summary>
        /// Starts at long.MaxValue until SetSpaceAvailable or SetSpaceLimit changes it.
        /// </summary>
        protected long SpaceAvailable { get; private set; } = long.MaxValue;

        /// <summary>
        /// Set only by Cancel and never cleared here.
        /// </summary>
        protected bool IsCanceled { get; private set; }

        public ParentIdHistory History { get; private set; }

        public List<string> MissingPaths { get; private set; }

        /// <summary>True while the run has to stop on the destination's space limit.</summary>
        public bool IsLimitExceeded { get; protected set; }

        public bool IsPaused { get; private set; }

        protected int FailedCount { get; set; }

        protected int TooLongCount { get; set; }

        protected int SkippedCount { get; set; }

        protected int AccessCount { get; set; }

        /// <summary>
        /// Null when no context was given.
        /// </summary>
        public virtual BaseConnection GetConnection()
        {
            return Context != null ? Context.GetConnection() : null;
        }

        /// <summary>
        /// Returns the list itself, so entries added by the caller appear in MissingPaths.
        /// </summary>
        public List<string> GetMissingPaths()
        {
            return MissingPaths;
        }

        public int GetFailedCount()
        {
            return FailedCount;
        }

        public int GetTooLongCount()
        {
            return TooLongCount;
        }

        public int GetSkippedCount()
        {
            return SkippedCount;
        }

        /// <summary>True when more files were denied access than the engine tolerates.</summary>
        public bool IsAccessCountExceeded()
        {
            // True only when both counts are above zero and the denials are at least the failures.
            // For example, AccessCount 3 and FailedCount 3 gives true, while 2 and 5 gives false.
            return AccessCount > 0 && AccessCount >= FailedCount && FailedCount > 0;
        }

        /// <summary>
        /// This setter and SetSpaceLimit write the same property, so whichever runs last wins.
        /// </summary>
        public void SetSpaceAvailable(long bytes)
        {
            SpaceAvailable = bytes;
        }

        public void SetSpaceLimit(long bytes)
        {
            SpaceAvailable = bytes;
        }

        public void SetHybridMode(bool value)
        {
            HybridMode = value;
        }

        /// <summary>
        /// Handlers run on the calling thread. Copying the delegate to a local first means a
        /// handler removed between the null check and the call cannot cause a null call.
        /// </summary>
        public void Pause()
        {
            IsPaused = true;
            resumed.Reset();
            EventHandler handler = WaitRequested;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void Resume()
        {
            IsPaused = false;
            resumed.Set();
        }

        /// <summary>
        /// Setting the event wakes any thread blocked in WaitIfPaused so it can see IsCanceled.
        /// IsPaused is left as it was.
        /// </summary>
        public virtual void Cancel()
        {
            IsCanceled = true;
            resumed.Set();
        }

        /// <summary>Blocks while the uploader is paused.</summary>
        protected void WaitIfPaused()
        {
            // Returns at once while the event is set.
            resumed.WaitOne();
        }

        public void AddItemProcessedHandler(EventHandler<EventArgs<BackupItem>> handler)
        {
            itemProcessed += handler;
        }

        public void AddItemFoundHandler(EventHandler<EventArgs<BackupItem>> handler)
        {
            itemFound += handler;
        }

        public void AddItemRequestedHandler(EventHandler<EventArgs<BackupItem>> handler)
        {
            itemRequested += handler;
        }

        /// <summary>
        /// Subscribes to itemQueued, which Raise fires after itemFound and before itemRequested.
        /// </summary>
        public void AddItemHandler(EventHandler<EventArgs<BackupItem>> handler)
        {
            itemQueued += handler;
        }

        public void AddFileProcessedHandler(EventHandler<EventArgs<BackupItem>> handler)
        {
            fileProcessed += handler;
        }

        /// <summary>
        /// Subscribes to fileUploaded, fired third among the processed events.
        /// </summary>
        public void A(EventHandler<EventArgs<BackupItem>> handler)
        {
            fileUploaded += handler;
        }

        public void AddVersionRecordedHandler(EventHandler<EventArgs<FileVersionRecord>> handler)
        {
            versionRecorded += handler;
        }

        public void AddRansomwareHandler(EventHandler<RansomwareEventArgs> handler)
        {
            ransomware += handler;
        }

        /// <summary>Scans the selected items (minus the excluded ones) and reports what to upload.</summary>
        public virtual void Scan(PlanItems items, PlanItems excludedItems, Guid planId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Start is Scan under another name.
        /// </summary>
        public virtual void Start(PlanItems items, PlanItems excludedItems, Guid planId)
        {
            Scan(items, excludedItems, planId);
        }

        /// <summary>Uploads one local file (e.g. a report) under the plan's folder.</summary>
        public virtual void UploadFile(string localPath, Guid planId)
        {
            throw new NotImplementedException();
        }

        public void Add(string localPath, Guid planId)
        {
            UploadFile(localPath, planId);
        }

        /// <summary>Uploads a settings file: local path and its name in storage.</summary>
        public virtual void A(string localPath, string storageName)
        {
            throw new NotImplementedException();
        }

        public virtual void BackupFile(IFileRequest request, bool wait)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Enqueue and AddUploadTask both only call BackupFile.
        /// </summary>
        public void Enqueue(IFileRequest request, bool wait)
        {
            BackupFile(request, wait);
        }

        /// <summary>Like BackupFile, but each item found is handed on as a processed one (the Exchange metadata).</summary>
        public void Accept(IFileRequest request, bool wait)
        {
            // The forwarder calls Raise with found false, so it fires only the processed events
            // and cannot loop back into itemFound.
            EventHandler<EventArgs<BackupItem>> forward = (s, e) => Raise(e, false, true);
            itemFound += forward;
            try
            {
                BackupFile(request, wait);
            }
            finally
            {
                // Removed in finally, even when BackupFile throws, so later BackupFile calls do
                // not forward.
                itemFound -= forward;
            }
        }

        public void AddUploadTask(IFileRequest request, bool wait)
        {
            BackupFile(request, wait);
        }

        public virtual BackupFileWriter A(IFileRequest request, bool wait)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Upload returns whatever the virtual A overload for IFileRequest returns.
        /// </summary>
        public BackupFileWriter Upload(IFileRequest request, bool wait)
        {
            return A(request, wait);
        }

        public virtual BackupFileWriter A(FileRequest request, FileUploadOptions options)
        {
            throw new NotImplementedException();
        }

        /// <summary>Moves a stored file to a new history path when it was renamed locally.</summary>
        public virtual void CheckMoveToFolder(string localPath, string historyPath, bool isFolder)
        {
            throw new NotImplementedException();
        }

        protected void OnCompleted()
        {
            EventHandler handler = Completed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void OnOptimizationComplete()
        {
            EventHandler handler = OptimizationComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected void OnRansomwareFound(RansomwareEventArgs e)
        {
            EventHandler<RansomwareEventArgs> handler = ransomware;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// With found set, the three found events fire in order: itemFound, itemQueued,
        /// itemRequested. With processed set, five events follow in their written order. With both
        /// flags false, nothing fires. During Accept, the processed events for an item fire inside
        /// its itemFound call, so they come before itemQueued and itemRequested for that same item.
        /// </summary>
        protected void Raise(EventArgs<BackupItem> e, bool found, bool processed)
        {
            if (found && itemFound != null)
            {
                itemFound(this, e);
            }

            if (found && itemQueued != null)
            {
                itemQueued(this, e);
            }

            if (found && itemRequested != null)
            {
                itemRequested(this, e);
            }

            if (processed)
            {
                itemProcessed?.Invoke(this, e);
                fileProcessed?.Invoke(this, e);
                fileUploaded?.Invoke(this, e);
                UploadFileProgress?.Invoke(this, e);
                AllPartsUploaded?.Invoke(this, e);
            }
        }

        protected void OnVersionRecorded(EventArgs<FileVersionRecord> e)
        {
            versionRecorded?.Invoke(this, e);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Setting the event releases any thread still waiting in WaitIfPaused when the uploader is
        /// disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            resumed.Set();
        }
    }
}
