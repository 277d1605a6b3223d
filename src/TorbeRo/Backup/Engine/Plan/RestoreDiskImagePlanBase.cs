namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDiskImagePlanBase : RestorePlan
    {
    }
}
