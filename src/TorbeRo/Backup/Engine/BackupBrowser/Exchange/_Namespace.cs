namespace TorbeRo.Backup.Engine.BackupBrowser.Exchange
{
}
