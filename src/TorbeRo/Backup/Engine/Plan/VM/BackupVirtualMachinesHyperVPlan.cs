using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class BackupVirtualMachinesHyperVPlan : BackupVirtualMachinesPlan
    {
    }
}
