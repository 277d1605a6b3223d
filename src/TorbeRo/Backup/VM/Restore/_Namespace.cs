namespace TorbeRo.Backup.VM.Restore
{
}
