using System;
using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Lists the paths a file plan selects: create() walks the plan's items, GetPaths() gives each
    /// path with true for a folder. Walking the plan's items belongs to the file backup design.
    /// </summary>
    public class FileScanner
    {
        private readonly Dictionary<string, bool> paths = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public FileScanner(Plan.Plan plan)
        {
            Plan = plan;
        }

        protected Plan.Plan Plan { get; private set; }

        /// <summary>True when the last walk reached every selected path.</summary>
        public bool BackupIsComplete { get; protected set; }

        public void create()
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, bool> GetPaths()
        {
            return paths;
        }
    }
}
