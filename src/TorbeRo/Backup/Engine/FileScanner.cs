using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Lists the paths a real-time file plan sees change: create() starts watching the plan's
    /// items, GetPaths() takes each path changed since the last call with true for a folder.
    /// </summary>
    public class FileScanner
    {
        private readonly object sync = new object();
        private readonly List<FileSystemWatcher> watchers = new List<FileSystemWatcher>();
        private List<string> excluded;
        private Dictionary<string, bool> paths = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public FileScanner(Plan.Plan plan)
        {
            Plan = plan;
        }

        protected Plan.Plan Plan { get; private set; }

        /// <summary>True when the last walk reached every selected path.</summary>
        public bool BackupIsComplete { get; protected set; }

        /// <summary>Watches each item (a folder with its subfolders, or a file); a missing item leaves BackupIsComplete false.</summary>
        public void create()
        {
            BackupIsComplete = true;
            excluded = Plan.ExcludedItems.Select(i => Path.GetFullPath(i.Path)).ToList();
            if (Plan.GetActualConnection() is FileSystemConnection)
            {
                // The versions stored into a destination folder inside an item are no changes to back up.
                excluded.Add(Path.GetFullPath(Plan.GetActualConnection().GetRootFolderPath(false)));
            }
            foreach (Plan.PlanItem item in Plan.Items)
            {
                string root = Path.GetFullPath(item.Path);
                if (!Directory.Exists(root) && !File.Exists(root))
                {
                    BackupIsComplete = false;
                    continue;
                }
                FileSystemWatcher watcher = Directory.Exists(root)
                    ? new FileSystemWatcher(root) { IncludeSubdirectories = true }
                    : new FileSystemWatcher(Path.GetDirectoryName(root), Path.GetFileName(root));
                watcher.Created += (s, e) => Add(e.FullPath);
                watcher.Changed += (s, e) => Add(e.FullPath);
                watcher.Deleted += (s, e) => Add(e.FullPath);
                watcher.Renamed += (s, e) => { Add(e.OldFullPath); Add(e.FullPath); };
                watcher.EnableRaisingEvents = true;
                watchers.Add(watcher);
            }
        }

        private void Add(string path)
        {
            if (excluded.Any(e => path == e || path.StartsWith(e + Path.DirectorySeparatorChar)))
            {
                return;
            }
            lock (sync)
            {
                paths[path] = Directory.Exists(path);
            }
        }

        /// <summary>The paths changed since the last call; later changes go to a new list.</summary>
        public Dictionary<string, bool> GetPaths()
        {
            lock (sync)
            {
                Dictionary<string, bool> changed = paths;
                paths = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                return changed;
            }
        }
    }
}
