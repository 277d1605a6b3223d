namespace TorbeRo.Backup.VM.ESXi
{
}
