namespace TorbeRo.Backup.Engine.BackupBrowser.PostgreSQL
{
}
