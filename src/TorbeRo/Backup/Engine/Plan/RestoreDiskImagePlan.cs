namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDiskImagePlan : RestoreDiskImagePlanBase
    {
    }
}
