namespace TorbeRo.Backup.Engine
{
    public class StorageClient
    {
    }
}
