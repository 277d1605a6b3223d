namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDiskImageTestPlan : RestoreDiskImagePlan
    {
    }
}
