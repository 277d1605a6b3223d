namespace TorbeRo.Backup.Engine.PlanHistory.SqliteDatabaseAccessor
{
}
