// Stand-in for a source of Hyper-V machine configuration files, read by the snapshot config reader (HyperVSnapshotConfigReader).
using System;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Files a machine's snapshot settings are read from.
    /// </summary>
    public abstract class HyperVConfigFileSet
    {
        protected HyperVConfigFileSet(string[] files)
        {
            Files = files ?? new string[0];
        }

        public string[] Files { get; private set; }
    }
}
