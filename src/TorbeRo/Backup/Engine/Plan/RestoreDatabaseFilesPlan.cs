namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Restores the stored database files only (no attach to a server).
    /// </summary>
    public class RestoreDatabaseFilesPlan : BackupPlan
    {
    }
}
