namespace TorbeRo.Backup.Engine.WebService.MBS.BackupNotification2Proxy
{
}
