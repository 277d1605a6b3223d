namespace TorbeRo.Backup.Engine.Plan
{
    public class BaseCloudBackupPlan : Plan
    {
    }
}
