using System.Collections.Generic;

namespace TorbeRo.Backup.Engine
{
    /// <summary>A stored virtual machine: the folder it is kept under, its index and its snapshots.</summary>
    public class StoredVmInfo
    {
        public StoredVmInfo(string path, StoredVmIndex index)
        {
            Path = path;
            Index = index;
            Snapshots = new List<VimSnapshotDescription>();
        }

        public string Path { get; private set; }

        public StoredVmIndex Index { get; private set; }

        public List<VimSnapshotDescription> Snapshots { get; private set; }
    }
}
