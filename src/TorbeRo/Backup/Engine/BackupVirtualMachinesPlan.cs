namespace TorbeRo.Backup.Engine
{
    public class BackupVirtualMachinesPlan : TorbeRo.Backup.Engine.Plan.BaseBackupPlan
    {
    }
}
