namespace TorbeRo.Backup.Engine
{
    public class ResolvedPlanEntry
    {
    }
}
