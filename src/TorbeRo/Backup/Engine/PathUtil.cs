using System.IO;

namespace TorbeRo.Backup.Engine
{
    public static class PathUtil
    {
        /// <summary>
        /// Restore destination as a full local path without a trailing separator.
        /// </summary>
        public static string RestoreUNC(string destination)
        {
            if (string.IsNullOrEmpty(destination))
            {
                return destination;
            }
            string full = Path.GetFullPath(destination);
            string root = Path.GetPathRoot(full);
            return full.Length > root.Length ? full.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) : full;
        }
    }
}
