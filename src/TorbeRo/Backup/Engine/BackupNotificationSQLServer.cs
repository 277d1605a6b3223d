namespace TorbeRo.Backup.Engine
{
    public class BackupNotificationSQLServer
    {
    }
}
