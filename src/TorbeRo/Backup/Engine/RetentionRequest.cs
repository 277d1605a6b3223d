using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Common part of the retention searches: the results the engines read through
    /// IBackupRequest (versions to delete, items whose deletion is delayed, the delay).
    /// </summary>
    public abstract class RetentionRequest : IBackupRequest
    {
        /// <summary>
        /// Days a version marked deleted is kept before it is purged; int.MaxValue when none.
        /// </summary>
        protected int DeletionDelay { get; set; } = int.MaxValue;

        public abstract override IEnumerable<BrowseItem> GetDeleteItems();

        public override int GetDeletionDelay()
        {
            return DeletionDelay;
        }

        protected void AddDelayedItem(RetentionItem item)
        {
            GetDelayedItems().Add(item);
        }

        protected void OnHeartbeat()
        {
            RaiseHeartbeat();
        }
    }
}
