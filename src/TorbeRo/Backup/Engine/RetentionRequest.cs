using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Common part of the retention searches: cancellation, progress heartbeat and the results
    /// the engines read (versions to delete, items whose deletion is delayed).
    /// </summary>
    public abstract class RetentionRequest : IBackupRequest
    {
        private readonly List<RetentionItem> delayedItems = new List<RetentionItem>();

        public event EventHandler Heartbeat;

        protected abh Cancel { get; private set; }

        /// <summary>
        /// Days a version marked deleted is kept before it is purged; int.MaxValue when none.
        /// </summary>
        protected int DeletionDelay { get; set; } = int.MaxValue;

        public void SetCanceler(abh cancel)
        {
            Cancel = cancel;
        }

        public void SetCancelable(abh cancel)
        {
            Cancel = cancel;
        }

        public void SetCancellation(abh cancel)
        {
            Cancel = cancel;
        }

        public IEnumerable<BrowseItem> GetItemsToDelete()
        {
            return GetDeleteItems();
        }

        public abstract IEnumerable<BrowseItem> GetDeleteItems();

        public int GetDeletionDelay()
        {
            return DeletionDelay;
        }

        public List<RetentionItem> GetDelayedItems()
        {
            return delayedItems;
        }

        protected void AddDelayedItem(RetentionItem item)
        {
            delayedItems.Add(item);
        }

        protected void OnHeartbeat()
        {
            EventHandler handler = Heartbeat;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
