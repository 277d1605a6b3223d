namespace TorbeRo.Backup.Engine.WebService.BackupObjectTypes
{
}
