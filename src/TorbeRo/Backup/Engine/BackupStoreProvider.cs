namespace TorbeRo.Backup.Engine
{
    public class BackupStoreProvider
    {
    }
}
