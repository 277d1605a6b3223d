namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationSQLServer : BackupNotificationBase
    {
    }
}
