namespace TorbeRo.Backup.Engine.Status.Monitoring
{
}
