namespace TorbeRo.Backup.Engine
{
    public class StorageServer
    {
    }
}
