namespace TorbeRo.Backup.Engine
{
    public class ExecutionHistory
    {
    }
}
