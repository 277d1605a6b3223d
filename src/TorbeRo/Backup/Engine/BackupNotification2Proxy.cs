namespace TorbeRo.Backup.Engine
{
    public static class BackupNotification2Proxy
    {
    }
}
