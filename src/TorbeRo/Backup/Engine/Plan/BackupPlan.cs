namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupPlan : BaseRestorePlan
    {
    }
}
