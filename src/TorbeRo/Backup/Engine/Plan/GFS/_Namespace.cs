namespace TorbeRo.Backup.Engine.Plan.GFS
{
}
