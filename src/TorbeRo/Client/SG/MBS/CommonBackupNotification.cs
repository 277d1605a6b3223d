namespace TorbeRo.Client.SG.MBS
{
    public class CommonBackupNotification : BackupNotificationBase
    {
    }
}
