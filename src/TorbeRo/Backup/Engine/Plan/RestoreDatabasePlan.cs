/*
 * Database restore plan that adds the name of the destination instance.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public class RestoreDatabasePlan : BackupPlan
    {
        public string DestinationInstanceName { get; set; }
    }
}
