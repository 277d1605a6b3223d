namespace TorbeRo.Backup.Engine
{
    public class CommonBackupNotification
    {
    }
}
