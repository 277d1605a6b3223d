/*
 * Backup kind kept in an image's metadata; GetImageSet accepts one but ignores it.
 */
namespace TorbeRo.Backup.Engine
{
    public enum SystemImageBackupKinds
    {
        DifferentialBackup,
        FullBackup,
        FullWithSoftware,
        FullWithoutSoftware
    }
}
