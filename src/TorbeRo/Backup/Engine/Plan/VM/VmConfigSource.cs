using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    /// <summary>
    /// A snapshot of an ESXi machine: its configuration and disks, and the disks the backup
    /// skipped (recorded so the saved configuration shows them).
    /// </summary>
    public class VmConfigSource : SnapshotHandle
    {
        public VmConfigSource()
        {
            Disks = new List<EsxiVirtualDisk>();
            SkippedDisks = new List<EsxiVirtualDisk>();
        }

        public string Name { get; set; }

        public VMConfigESXi Config { get; set; }

        public List<EsxiVirtualDisk> Disks { get; set; }

        public List<EsxiVirtualDisk> SkippedDisks { get; set; }

        public VMConfigESXi GetConfig()
        {
            return Config;
        }

        public List<EsxiVirtualDisk> GetDisks()
        {
            return Disks;
        }

        public void AddSkippedDisk(EsxiVirtualDisk disk)
        {
            if (!SkippedDisks.Contains(disk))
            {
                SkippedDisks.Add(disk);
            }
        }
    }
}
