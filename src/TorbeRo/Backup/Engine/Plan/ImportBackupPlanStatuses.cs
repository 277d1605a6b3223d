/*
 * Import status values of a plan; Done is the only member.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum ImportBackupPlanStatuses
    {
        Done
    }
}
