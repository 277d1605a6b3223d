namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationFiles : BackupNotificationBase
    {
    }
}
