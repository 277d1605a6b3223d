namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Common base of the SQL Server restore plans (database and database files).
    /// </summary>
    public class BackupPlan : BaseRestorePlan
    {
    }
}
