namespace TorbeRo.Backup.Engine.Plan
{
    public class BaseBackupPlan : BasePlan, RetentionPolicy
    {
    }
}
