namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationBase
    {
    }
}
