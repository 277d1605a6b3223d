/*
 * Oracle backup kinds; FULL and Full are separate members, since enum names are case-sensitive.
 */
namespace TorbeRo.Backup.Engine.Plan
{
    public enum OracleBackupType
    {
        DIFFERENTIAL,
        ExpdpExport,
        FULL,
        Full,
        FullOffline,
        LV0_INCREMENTAL,
        LV1,
        RMANBackup
    }
}
