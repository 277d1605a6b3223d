namespace TorbeRo.Backup.Engine
{
    public class DatabaseBackupResult
    {
    }
}
