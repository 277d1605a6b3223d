namespace TorbeRo.Backup.Engine
{
    public class StorageLimits
    {
    }
}
