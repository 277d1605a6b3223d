namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationFiles : BackupNotificationBase
    {
    }
}
