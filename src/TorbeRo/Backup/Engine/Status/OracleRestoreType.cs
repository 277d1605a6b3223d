/*
 * Two restore kinds; Restore is 0, the value before any assignment.
 */
namespace TorbeRo.Backup.Engine.Status
{
    public enum OracleRestoreType
    {
        Restore,
        Recovery
    }
}
