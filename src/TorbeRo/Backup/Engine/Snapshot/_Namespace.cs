namespace TorbeRo.Backup.Engine.Snapshot
{
}
