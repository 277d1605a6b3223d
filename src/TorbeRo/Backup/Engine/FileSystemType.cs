/*
 * File system kinds; Unknown is zero, the value of an unset field.
 */
namespace TorbeRo.Backup.Engine
{
    public enum FileSystemType
    {
        Unknown,
        NTFS
    }
}
