using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// A search over the stored versions (retention, purge, browse): it runs under a cancel token,
    /// reports a heartbeat, and yields the items to delete and those whose deletion is delayed.
    /// A base class rather than an interface, so each search overrides only what it has.
    /// SetCanceler/SetCancelable/SetCancellation are one member under the callers' names;
    /// Execute, A and GetFilesList all run the search (Run).
    /// </summary>
    public abstract class IBackupRequest
    {
        private readonly List<RetentionItem> delayedItems = new List<RetentionItem>();
        private readonly List<BrowseItem> historyFiles = new List<BrowseItem>();

        public virtual event EventHandler Heartbeat;

        protected RunCancelToken CancelToken { get; private set; }

        public virtual List<BrowseItem> BackupHistoryFiles
        {
            get { return historyFiles; }
        }

        public virtual void SetCanceler(RunCancelToken cancel)
        {
            CancelToken = cancel;
        }

        public virtual void SetCancelable(RunCancelToken cancel)
        {
            SetCanceler(cancel);
        }

        public virtual void SetCancellation(RunCancelToken cancel)
        {
            SetCanceler(cancel);
        }

        public virtual void Execute(RunCancelToken cancel)
        {
            SetCanceler(cancel);
            Run();
        }

        public virtual void A(RunCancelToken cancel)
        {
            Execute(cancel);
        }

        public virtual void GetFilesList(RunCancelToken cancel)
        {
            Execute(cancel);
        }

        public virtual IEnumerable<BrowseItem> GetItemsToDelete()
        {
            return GetDeleteItems();
        }

        public virtual IEnumerable<BrowseItem> GetDeleteItems()
        {
            return Enumerable.Empty<BrowseItem>();
        }

        public virtual int GetDeletionDelay()
        {
            return int.MaxValue;
        }

        public virtual List<RetentionItem> GetDelayedItems()
        {
            return delayedItems;
        }

        /// <summary>The search itself; each kind of request defines it.</summary>
        protected virtual void Run()
        {
            throw new NotImplementedException();
        }

        protected void RaiseHeartbeat()
        {
            EventHandler handler = Heartbeat;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
