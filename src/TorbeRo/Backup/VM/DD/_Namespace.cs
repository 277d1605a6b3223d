namespace TorbeRo.Backup.VM.DD
{
}
