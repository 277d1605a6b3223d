namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationVMWare : BackupNotificationBase
    {
    }
}
