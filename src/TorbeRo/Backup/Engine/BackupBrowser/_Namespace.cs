namespace TorbeRo.Backup.Engine.BackupBrowser
{
}
