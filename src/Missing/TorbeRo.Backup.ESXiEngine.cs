namespace TorbeRo.Backup.ESXiEngine
{
}
