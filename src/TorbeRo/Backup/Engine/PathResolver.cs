/*
 * Builds and parses database backup file names made of underscore-separated fields: database,
 * backup type, then a timestamp in the invariant culture. GetBackupType reads the type back from
 * the second-to-last field, so the timestamp must stay last and contain no underscore.
 */
using System;
using System.Globalization;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Names of database backup files.
    /// </summary>
    public static class PathResolver
    {
        private const string TimestampFormat = "yyyyMMddHHmmss";

        public static string GetBackupFileName(string databaseName, BackupType type, DateTime time)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", databaseName, type, GetFileTimestampString(time));
        }

        /// <summary>Where the backup files of a database are kept in the history: MSSQL/&lt;instance&gt;/&lt;database&gt;/&lt;file name&gt;.</summary>
        public static string GetHistoryPath(string instanceName, string databaseName, string fileName)
        {
            return "MSSQL/" + instanceName + "/" + databaseName + "/" + fileName;
        }

        /// <summary>The backup type a backup file name (GetBackupFileName) carries.</summary>
        public static BackupType GetBackupType(string historyPath)
        {
            string[] parts = historyPath.Split('_');
            // Example: "my_db_<type>_<stamp>" splits into four parts and parts[2] is parsed, so
            // underscores in the database name do no harm. A name with no underscore throws
            // IndexOutOfRangeException, and an unknown type throws in Enum.Parse.
            return (BackupType)Enum.Parse(typeof(BackupType), parts[parts.Length - 2]);
        }

        public static string GetFileTimestampString(DateTime time)
        {
            return time.ToString(TimestampFormat, CultureInfo.InvariantCulture);
        }

        public static string GetMangledFilePath(string databaseName, DateTime time, IFormattable versions)
        {
            // A null versions value leaves the third field empty, so the name ends with an
            // underscore.
            return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", databaseName, GetFileTimestampString(time),
                versions == null ? string.Empty : versions.ToString(null, CultureInfo.InvariantCulture));
        }
    }
}
