namespace TorbeRo.Backup.Engine.Deduplication
{
}
