using System.Collections.Generic;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    /// <summary>
    /// One Hyper-V snapshot and the disk files it uses.
    /// </summary>
    public class HyperVSnapshot
    {
        public HyperVSnapshot()
        {
            Disks = new List<HyperVSnapshotDisk>();
        }

        public string Id { get; set; }

        public List<HyperVSnapshotDisk> Disks { get; set; }
    }
}
