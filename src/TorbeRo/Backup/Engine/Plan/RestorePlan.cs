namespace TorbeRo.Backup.Engine.Plan
{
    public class RestorePlan : BaseRestorePlan
    {
    }
}
