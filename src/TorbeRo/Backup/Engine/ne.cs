using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A batch of items deleted together; a() lists them.</summary>
    public class ne : BackupItem
    {
        private readonly List<BackupItem> items;

        public ne(IEnumerable<BackupItem> items)
        {
            this.items = new List<BackupItem>(items);
        }

        public IList<BackupItem> a()
        {
            return items;
        }
    }
}
