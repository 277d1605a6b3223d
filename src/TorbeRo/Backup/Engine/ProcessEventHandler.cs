namespace TorbeRo.Backup.Engine
{
    public class ProcessEventHandler
    {
    }
}
