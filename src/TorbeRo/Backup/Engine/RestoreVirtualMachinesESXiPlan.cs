namespace TorbeRo.Backup.Engine
{
    public class RestoreVirtualMachinesESXiPlan : TorbeRo.Backup.Engine.Plan.BaseRestorePlan
    {
    }
}
