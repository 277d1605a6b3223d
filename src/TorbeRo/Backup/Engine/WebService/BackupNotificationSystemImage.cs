namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationSystemImage : BackupNotificationBase
    {
    }
}
