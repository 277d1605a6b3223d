using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A folder of the history with its subfolders and files.
    /// </summary>
    public class HistoryTree : BackupVersionBase
    {
        public HistoryTree()
        {
            Folders = new List<HistoryTree>();
            Files = new List<BackupFileEntry>();
        }

        public List<HistoryTree> Folders { get; private set; }

        public List<BackupFileEntry> Files { get; private set; }

        public IEnumerable<HistoryTree> eW()
        {
            return Folders;
        }

        public IEnumerable<BackupFileEntry> ew()
        {
            return Files;
        }

        public HistoryTree a(long id)
        {
            return Folders.FirstOrDefault(f => f.Id == id);
        }

        public BackupFileEntry A(long id)
        {
            return Files.FirstOrDefault(f => f.Id == id);
        }
    }
}
