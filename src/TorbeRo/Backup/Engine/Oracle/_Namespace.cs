namespace TorbeRo.Backup.Engine.Oracle
{
}
