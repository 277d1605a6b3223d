namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationExchangeServer : BackupNotificationBase
    {
    }
}
