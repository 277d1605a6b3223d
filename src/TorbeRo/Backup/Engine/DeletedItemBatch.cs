using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A batch of items deleted together; GetItems() lists them.</summary>
    public class DeletedItemBatch : BackupItem
    {
        private readonly List<BackupItem> items;

        public DeletedItemBatch(IEnumerable<BackupItem> items)
        {
            this.items = new List<BackupItem>(items);
        }

        public IList<BackupItem> GetItems()
        {
            return items;
        }
    }
}
