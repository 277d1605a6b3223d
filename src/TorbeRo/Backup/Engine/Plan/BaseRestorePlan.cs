namespace TorbeRo.Backup.Engine.Plan
{
    public class BaseRestorePlan : BasePlan
    {
    }
}
