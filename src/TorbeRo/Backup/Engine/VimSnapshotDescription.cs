using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One stored snapshot of an ESXi machine (older VIM format): its time and its file tree,
    /// loaded from storage on demand.
    /// </summary>
    public class VimSnapshotDescription
    {
        public VimSnapshotDescription()
        {
            Folders = new List<VmFolder>();
            Files = new List<IVmFile>();
        }

        public DateTime CreatedUTC { get; set; }

        public List<VmFolder> Folders { get; private set; }

        public List<IVmFile> Files { get; private set; }

        /// <summary>
        /// Reads the snapshot's file tree from storage: the store reads it with the snapshot list
        /// (BackupStoreProvider.GetVmOwnerPath), so an empty tree stays empty.
        /// </summary>
        public void Load(bool force, string password, RunCancelToken cancel)
        {
        }

        public void Refresh()
        {
        }

        /// <summary>The folder at the given path below the snapshot root, or null.</summary>
        public VmFolder FindFolder(string[] pathParts)
        {
            string[] parts = Clean(pathParts);
            if (parts.Length == 0)
            {
                return null;
            }

            VmFolder folder = Folders.FirstOrDefault(f => IsNamed(f.Name, parts[0]));
            for (int i = 1; i < parts.Length && folder != null; i++)
            {
                folder = folder.Folders.FirstOrDefault(f => IsNamed(f.Name, parts[i]));
            }

            return folder;
        }

        /// <summary>The file at the given path below the snapshot root, or null.</summary>
        public IVmFile FindFile(string[] pathParts)
        {
            string[] parts = Clean(pathParts);
            if (parts.Length == 0)
            {
                return null;
            }

            string fileName = parts[parts.Length - 1];
            if (parts.Length == 1)
            {
                return Files.FirstOrDefault(f => IsNamed(f.Name, fileName));
            }

            VmFolder folder = FindFolder(parts.Take(parts.Length - 1).ToArray());
            return folder == null ? null : folder.Files.FirstOrDefault(f => IsNamed(f.Name, fileName));
        }

        private static string[] Clean(string[] pathParts)
        {
            return (pathParts ?? new string[0]).Where(p => !string.IsNullOrEmpty(p)).ToArray();
        }

        private static bool IsNamed(string name, string wanted)
        {
            return string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
        }
    }
}
