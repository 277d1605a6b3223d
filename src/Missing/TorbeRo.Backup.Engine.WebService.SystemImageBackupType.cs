namespace TorbeRo.Backup.Engine.WebService.SystemImageBackupType
{
}
