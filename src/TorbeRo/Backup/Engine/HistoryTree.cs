/*
 * One folder node of a history tree, holding lists of child folders and files; the lookups search
 * only this node's direct children, not deeper levels.
 */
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

        public IEnumerable<HistoryTree> GetFolders()
        {
            return Folders;
        }

        public IEnumerable<BackupFileEntry> GetFiles()
        {
            return Files;
        }

        /// <summary>
        /// Linear search by id over the direct subfolders; returns null when none matches, and the
        /// first one when several share the id.
        /// </summary>
        public HistoryTree FindFolder(long id)
        {
            return Folders.FirstOrDefault(f => f.Id == id);
        }

        public BackupFileEntry FindFile(long id)
        {
            return Files.FirstOrDefault(f => f.Id == id);
        }
    }
}
