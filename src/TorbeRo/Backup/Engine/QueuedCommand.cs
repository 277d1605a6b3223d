namespace TorbeRo.Backup.Engine
{
    public class QueuedCommand
    {
    }
}
