namespace TorbeRo.Backup.Engine.Application
{
}
