namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDatabasePlan : BackupPlan
    {
    }
}
