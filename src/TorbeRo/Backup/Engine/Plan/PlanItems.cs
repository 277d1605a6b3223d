namespace TorbeRo.Backup.Engine.Plan
{
    public class PlanItems
    {
    }
}
