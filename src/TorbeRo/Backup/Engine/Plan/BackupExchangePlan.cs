namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupExchangePlan : BaseBackupPlan
    {
    }
}
