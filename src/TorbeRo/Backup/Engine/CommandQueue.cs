namespace TorbeRo.Backup.Engine
{
    public class CommandQueue
    {
    }
}
