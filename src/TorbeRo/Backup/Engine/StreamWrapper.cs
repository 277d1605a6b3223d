namespace TorbeRo.Backup.Engine
{
    public class StreamWrapper
    {
    }
}
