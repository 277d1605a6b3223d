namespace TorbeRo.Backup.VM.ESXi.Config
{
}
