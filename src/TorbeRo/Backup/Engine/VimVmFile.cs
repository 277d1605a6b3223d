using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A stored file of an ESXi snapshot (older VIM format): where it came from on the machine,
    /// the stored disk it belongs to, and its stored versions by time.
    /// </summary>
    public class VimVmFile : IVmFile
    {
        public VimVmFile()
        {
            Versions = new List<VimVmFile>();
        }

        public string Name { get; set; }

        public DateTime ModifiedUTC { get; set; }

        public SourceLocation SourceFile { get; set; }

        public StoredDisk Disk { get; set; }

        /// <summary>The file's stored versions, each with its own time and disk.</summary>
        public List<VimVmFile> Versions { get; private set; }

        /// <summary>The newest version not later than the given time (or this file when it has no versions).</summary>
        public VimVmFile ResolveDiskFile(DateTime pointInTimeUtc)
        {
            if (Versions.Count == 0)
            {
                return Disk != null && ModifiedUTC <= pointInTimeUtc ? this : null;
            }

            return Versions.Where(v => v.Disk != null && v.ModifiedUTC <= pointInTimeUtc)
                .OrderByDescending(v => v.ModifiedUTC)
                .FirstOrDefault();
        }

        /// <summary>The file's location on the machine it was backed up from.</summary>
        public class SourceLocation
        {
            public string LocalPath { get; set; }
        }

        /// <summary>The stored disk (container) the file's data is in.</summary>
        public class StoredDisk
        {
            public int Index { get; set; }
        }
    }
}
