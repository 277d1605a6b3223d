namespace TorbeRo.Backup.Engine.Plan
{
    public class BackupPlanStartedBase
    {
    }
}
