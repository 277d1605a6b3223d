namespace TorbeRo.Backup.Engine.PlanHistory
{
    public class File
    {
    }
}
