namespace TorbeRo.Backup.Engine.BackupBrowser.VM
{
}
