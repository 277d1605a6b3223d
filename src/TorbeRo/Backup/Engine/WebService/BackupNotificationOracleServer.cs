namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationOracleServer : BackupNotificationBase
    {
    }
}
