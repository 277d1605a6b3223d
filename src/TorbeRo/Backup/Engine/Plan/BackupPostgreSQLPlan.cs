namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupPostgreSQLPlan : BaseBackupPlan
    {
    }
}
