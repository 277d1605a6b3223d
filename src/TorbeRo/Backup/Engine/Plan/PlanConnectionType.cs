namespace TorbeRo.Backup.Engine.Plan
{
    public static class PlanConnectionType
    {
    }
}
