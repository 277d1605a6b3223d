namespace TorbeRo.Backup.Engine.Plan
{
    public class Plan : BaseBackupPlan
    {
    }
}
