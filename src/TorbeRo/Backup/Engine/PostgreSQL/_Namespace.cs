namespace TorbeRo.Backup.Engine.PostgreSQL
{
}
