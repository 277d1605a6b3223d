using System.Collections.Generic;
using System.Linq;
using TorbeRo.Backup.Engine.Plan;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores stored VMs to an ESXi host (ConnectionHost) onto one datastore.
    /// </summary>
    public class RestoreVirtualMachinesESXiPlan : BaseRestorePlan
    {
        public RestoreVirtualMachinesESXiPlan()
        {
            VirtualMachines = new List<RestoredVirtualMachine>();
        }

        public string ConnectionHost { get; set; }

        public string RootFolder { get; set; }

        public string Datastore { get; set; }

        public string BackupEncryptionKey { get; set; }

        public bool SingleBackupContainer { get; set; }

        public bool PoweronVMAfterRestore { get; set; }

        public VMRestoreBehavior BehaviorOnCoincidence { get; set; }

        public List<RestoredVirtualMachine> VirtualMachines { get; set; }

        /// <summary>
        /// Names of the machines the restore creates or replaces on the host.
        /// </summary>
        public List<string> GetMachineFilter()
        {
            return VirtualMachines.Select(vm => vm.NewVMName).ToList();
        }
    }
}
