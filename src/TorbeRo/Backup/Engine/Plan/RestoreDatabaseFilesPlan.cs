namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDatabaseFilesPlan : BackupPlan
    {
    }
}
