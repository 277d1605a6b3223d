namespace TorbeRo.Backup.Engine.Plan
{
    public class OracleRmanPlan : BaseRestorePlan
    {
    }
}
