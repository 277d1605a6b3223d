namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationSystemImage : BackupNotificationBase
    {
    }
}
