namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationExchangeServer : BackupNotificationBase
    {
    }
}
