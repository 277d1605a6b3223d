/*
 * Holds the backslash as a directory separator string.
 */
namespace TorbeRo.Backup.Engine
{
    public static class UtilityPath
    {
        public const string BackSlashDirectorySeparator = "\\";
    }
}
