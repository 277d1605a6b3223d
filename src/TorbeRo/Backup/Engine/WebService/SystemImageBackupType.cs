/*
 * Backup type named in a system image report, including Restore.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public enum SystemImageBackupType
    {
        Full,
        Differential,
        FullBackup,
        Restore
    }
}
