namespace TorbeRo.Backup.Engine
{
    public class CloudFileProcessor
    {
    }
}
