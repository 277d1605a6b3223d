namespace TorbeRo.Backup.Engine.Plan.VM
{
    public class BackupVirtualMachinesESXiPlan
    {
    }
}
