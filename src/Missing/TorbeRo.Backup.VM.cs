namespace TorbeRo.Backup.VM
{
}
