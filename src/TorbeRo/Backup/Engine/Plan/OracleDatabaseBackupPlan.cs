namespace TorbeRo.Backup.Engine.Plan
{
    public class OracleDatabaseBackupPlan : BaseBackupPlan
    {
    }
}
