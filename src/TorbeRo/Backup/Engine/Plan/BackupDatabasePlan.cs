namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupDatabasePlan : BaseBackupPlan
    {
    }
}
