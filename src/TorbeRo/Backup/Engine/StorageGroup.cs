namespace TorbeRo.Backup.Engine
{
    public class StorageGroup
    {
    }
}
