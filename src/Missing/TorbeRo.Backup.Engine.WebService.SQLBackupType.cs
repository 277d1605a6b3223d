namespace TorbeRo.Backup.Engine.WebService.SQLBackupType
{
}
