namespace TorbeRo.Backup.Engine.Plan
{
    public class VmFileLevelRestorePlan : BaseRestorePlan
    {
    }
}
