namespace TorbeRo.Backup.Engine.WebService.MBS
{
    public static class BackupNotification2Proxy
    {
    }
}
