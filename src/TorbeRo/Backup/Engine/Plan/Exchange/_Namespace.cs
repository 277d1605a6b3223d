namespace TorbeRo.Backup.Engine.Plan.Exchange
{
}
