using System.Collections.Generic;
using TorbeRo.Backup.DiskImage.data;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A virtual machine selected in an ESXi plan with the disks (and volumes) chosen for backup.
    /// The machine is matched by UUID first, then by name.
    /// </summary>
    public class VirtualMachineDisks
    {
        public VirtualMachineDisks()
        {
            DiskInfo = new List<DiskInfoCommunication>();
        }

        public string UUID { get; set; }

        public string VMName { get; set; }

        public List<DiskInfoCommunication> DiskInfo { get; set; }
    }
}
