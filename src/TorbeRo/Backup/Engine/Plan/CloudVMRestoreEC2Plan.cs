namespace TorbeRo.Backup.Engine.Plan
{
    public class CloudVMRestoreEC2Plan : BaseRestorePlan
    {
    }
}
