using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restores files (Items: paths inside the VM's disks) out of a stored virtual machine.
    /// </summary>
    public class VmFileLevelRestorePlan : BaseRestorePlan
    {
        public VmFileLevelRestorePlan()
        {
            Items = new List<string>();
        }

        public HostType HostType { get; set; }

        public string HostName { get; set; }

        public string VmName { get; set; }

        public List<string> Items { get; set; }

        public string Destination { get; set; }

        public bool OverwriteExisting { get; set; }

        public bool SkipLostRevisions { get; set; }
    }
}
