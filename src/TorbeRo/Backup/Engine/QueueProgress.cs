namespace TorbeRo.Backup.Engine
{
    public class QueueProgress
    {
    }
}
