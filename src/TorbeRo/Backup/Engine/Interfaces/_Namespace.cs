namespace TorbeRo.Backup.Engine.Interfaces
{
}
