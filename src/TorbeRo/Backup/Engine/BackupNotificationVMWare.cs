namespace TorbeRo.Backup.Engine
{
    public class BackupNotificationVMWare
    {
    }
}
