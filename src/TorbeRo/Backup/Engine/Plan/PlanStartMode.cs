/*
 * The ways a plan run can be started, from a scheduled update to immediate full, incremental or
 * log backups.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum PlanStartMode
    {
        RUN_GFS_JOB,
        START_DIFFERENTIAL_UPLOAD_NOW,
        START_INCREMENTAL_BACKUP_0_NOW,
        START_LOG_BACKUP_NOW,
        TAKE_FAILED_BACKUP_NOW,
        TAKE_FULL_BACKUP_NOW,
        UPDATE_BY_SCHEDULE
    }
}
