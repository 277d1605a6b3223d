namespace TorbeRo.Backup.Engine.Utils.Options
{
}
