namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreVirtualMachinesToCloudPlan : RestoreDiskImagePlanBase
    {
    }
}
