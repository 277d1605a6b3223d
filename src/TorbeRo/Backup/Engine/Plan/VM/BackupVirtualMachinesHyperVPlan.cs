/*
 * Hyper-V backup plan settings: the VSS provider id and the per-machine settings, a list the
 * constructor starts empty.
 */
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class BackupVirtualMachinesHyperVPlan : BackupVirtualMachinesPlan
    {
        public BackupVirtualMachinesHyperVPlan()
        {
            HyperVMachinesEx = new List<HyperVMachineInfo>();
        }

        public Guid VSSProviderID { get; set; }

        public List<HyperVMachineInfo> HyperVMachinesEx { get; set; }
    }
}
