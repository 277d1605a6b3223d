/*
 * Settings of an ESXi virtual machine backup: the connection and resolved host, vCenter, login,
 * password and port, quiesce and change-tracking flags, and the machines with their disks. The
 * constructor starts VirtualMachinesEx empty so machines can be added without a null check.
 */
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class BackupVirtualMachinesESXiPlan : BackupVirtualMachinesPlan
    {
        public BackupVirtualMachinesESXiPlan()
        {
            VirtualMachinesEx = new List<VirtualMachineDisks>();
        }

        public string ConnectionHost { get; set; }

        public string ResolvedHost { get; set; }

        public string VCenter { get; set; }

        public string Login { get; set; }

        public string Password { get; set; }

        public int Port { get; set; }

        public bool Quiesce { get; set; }

        public bool UseChangeBlockTracking { get; set; }

        public List<VirtualMachineDisks> VirtualMachinesEx { get; set; }
    }
}
