namespace TorbeRo.Backup.Engine
{
    public class StorageGroupComponentInfo
    {
    }
}
