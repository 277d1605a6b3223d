namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationSQLServer : BackupNotificationBase
    {
    }
}
