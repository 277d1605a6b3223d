namespace TorbeRo.Backup.Engine.Cloud.Stream
{
}
