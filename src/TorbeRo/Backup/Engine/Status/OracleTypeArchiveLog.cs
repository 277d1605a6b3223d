/*
 * A single value, AllLogs, which is also the type's default (0).
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum OracleTypeArchiveLog
    {
        AllLogs
    }
}
