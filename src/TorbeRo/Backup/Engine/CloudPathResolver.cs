/*
 * Builds bunch names from a plan's bunch name, and encodes or decodes VM restore item paths.
 * GetSubPath writes the four-part form with an empty snapshot part, which Parse reads back as long
 * as no part contains the separator.
 */
using System;
using System.Globalization;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Names of archive bunches and the encoding of a VM restore item path.
    /// A VM restore item path is "fullPath|pointInTimeUtc|snapshotInfo|subPath", the time in
    /// round-trip ("o") format.
    /// </summary>
    public static class CloudPathResolver
    {
        private const char ItemSeparator = '|';
        private const string ArchiveSuffix = "_archive";
        private const string FullSuffix = "_full";

        public static string GetBunchName(string planBunchName)
        {
            // Colons become dollar signs, so "plan:1" gives "plan$1", "plan$1_archive" and
            // "plan$1_archive_full" from the three name methods.
            return planBunchName.Replace(':', '$');
        }

        public static string GetArchiveBunchName(string planBunchName)
        {
            return GetBunchName(planBunchName) + ArchiveSuffix;
        }

        public static string GetArchiveBunchNameFull(string planBunchName)
        {
            return GetArchiveBunchName(planBunchName) + FullSuffix;
        }

        public static bool Parse(string itemPath, out string fullPath, out DateTime pointInTimeUtc, out string snapshotInfo, out string subPath)
        {
            fullPath = null;
            pointInTimeUtc = DateTime.MinValue;
            snapshotInfo = null;
            subPath = null;
            if (string.IsNullOrEmpty(itemPath))
            {
                return false;
            }
            string[] parts = itemPath.Split(ItemSeparator);
            // A part holding '|' adds an extra split, so such a path fails here.
            if (parts.Length != 4)
            {
                return false;
            }
            DateTime time;
            if (!DateTime.TryParse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out time))
            {
                return false;
            }
            fullPath = parts[0];
            // RoundtripKind keeps a "Z" time as UTC and an offset time as local. ToUniversalTime
            // then converts the local one, and treats a time with neither marker as local.
            pointInTimeUtc = time.ToUniversalTime();
            snapshotInfo = parts[2];
            subPath = parts[3];
            return true;
        }

        public static string GetParentDir(string path)
        {
            // Trailing backslashes are ignored: "C:\a\b\" gives "C:\a", and a path without any
            // backslash gives an empty string.
            int index = path.TrimEnd('\\').LastIndexOf('\\');
            return index < 0 ? string.Empty : path.Substring(0, index);
        }

        /// <summary>
        /// Item path of a sub path of the same restore point.
        /// </summary>
        public static string GetSubPath(string fullPath, DateTime pointInTimeUtc, string subPath)
        {
            return string.Join(ItemSeparator.ToString(), fullPath, pointInTimeUtc.ToString("o", CultureInfo.InvariantCulture), string.Empty, subPath);
        }
    }
}
