namespace TorbeRo.Backup.Engine.WindowsServer
{
}
