using System.Collections.Generic;
using TorbeRo.Backup.Engine.Plan;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Common part of the virtual-machine backup plans.
    /// </summary>
    public class BackupVirtualMachinesPlan : BaseBackupPlan
    {
        public BackupVirtualMachinesPlan()
        {
            VirtualMachines = new List<string>();
        }

        public string Host { get; set; }

        public VMBackupTypes VMBackupType { get; set; }

        public List<string> VirtualMachines { get; set; }
    }
}
