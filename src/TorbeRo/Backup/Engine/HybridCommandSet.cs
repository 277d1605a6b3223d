using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The delete commands of a hybrid pass: plain deletes and delayed (faded) deletes.</summary>
    public class HybridCommandSet
    {
        private readonly List<BackupItem> deleted = new List<BackupItem>();
        private readonly List<BackupItem> fadedDelete = new List<BackupItem>();

        public List<BackupItem> GetDeleted()
        {
            return deleted;
        }

        public List<BackupItem> GetFadedDelete()
        {
            return fadedDelete;
        }
    }
}
