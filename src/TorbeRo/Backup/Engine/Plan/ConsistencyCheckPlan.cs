namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Checks that what the history records is present in storage.
    /// </summary>
    public class ConsistencyCheckPlan : BasePlan
    {
    }
}
