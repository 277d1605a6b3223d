/*
 * Backup type reported for a system image run, numbered by position.
 */
namespace TorbeRo.Client.SG.MBS
{
    public enum SystemImageBackupType
    {
        Full,
        Differential,
        FullBackup,
        Restore
    }
}
