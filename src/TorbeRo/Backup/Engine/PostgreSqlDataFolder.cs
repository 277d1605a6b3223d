/*
 * Checks a PostgreSQL data directory: whether a folder holds a PG_VERSION file, how to step up to
 * its parent folder, and whether a postmaster.pid lock belongs to a process that is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// PostgreSQL data-folder and lock checks.
    /// </summary>
    public static class PostgreSqlDataFolder
    {
        private const string VersionFileName = "PG_VERSION";

        public static bool IsValidDataFolder(string dataDirectory)
        {
            return !string.IsNullOrEmpty(dataDirectory)
                && Directory.Exists(dataDirectory)
                && File.Exists(Path.Combine(dataDirectory, VersionFileName));
        }

        public static string UpToOneLevel(string path)
        {
            // Trailing separators are trimmed first, so "C:\pg\data\" gives "C:\pg" and not
            // "C:\pg\data". A null path throws at TrimEnd.
            return Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        }

        /// <summary>True when the first line of a postmaster.pid names a running process.</summary>
        public static bool IsLiveLock(string pidFile)
        {
            int pid;
            // File.ReadLines throws when the file is missing. An empty file gives a null first
            // line, and that line or a non-numeric one fails TryParse, so it counts as no lock.
            if (!int.TryParse(File.ReadLines(pidFile).FirstOrDefault(), out pid))
            {
                return false;
            }
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, and the
                // lock is then taken as stale.
                return !Process.GetProcessById(pid).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
