namespace TorbeRo.Client.SG.MBS
{
    public class BackupNotificationVMWare : BackupNotificationBase
    {
    }
}
