namespace TorbeRo.Backup.Engine.Plan
{
    public class ConsistencyCheckPlan : BasePlan
    {
    }
}
