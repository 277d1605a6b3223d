namespace TorbeRo.Backup.Engine.Plan
{
    public class CloudVMBackupEC2Plan : BaseBackupPlan
    {
    }
}
