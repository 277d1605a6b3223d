namespace TorbeRo.Backup.Engine.VM
{
}
