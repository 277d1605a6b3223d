using System;
using System.Collections.Generic;
using System.Linq;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// History paths of a PostgreSQL backup: data-directory files under RootFolderName with their
    /// path relative to the data directory, and the backup description file under
    /// ServiceFolderName.
    /// </summary>
    public static class PostgreSqlFileNames
    {
        public const string RootFolderName = "PostgreSQL";
        public const string DataFolderName = "data";
        public const string ServiceFolderName = "$service$";
        public const string UnknownFolderName = "unknown";
        public const string BackupDescriptionFileName = "backup.xml";

        private const char Separator = '\\';

        /// <summary>Joins the parts with backslashes, under RootFolderName when withRootFolder.</summary>
        public static string BuildEngineFileInfo(bool withRootFolder, params string[] parts)
        {
            IEnumerable<string> all = parts.Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Trim(Separator, '/'));
            if (withRootFolder)
            {
                all = new[] { RootFolderName }.Concat(all);
            }
            return string.Join(Separator.ToString(), all.Where(p => p.Length > 0));
        }

        /// <summary>Path of the backup description file relative to RootFolderName.</summary>
        public static string MakeBackupServiceInfo()
        {
            return ServiceFolderName + Separator + BackupDescriptionFileName;
        }

        /// <summary>
        /// DataFolderName for a data-directory file, with dirSubPath its folder relative to the data
        /// directory (a local path); UnknownFolderName for anything else (the description file, foreign paths).
        /// </summary>
        public static string GetHistoryType(string historyPath, out string dirSubPath)
        {
            dirSubPath = string.Empty;
            if (string.IsNullOrEmpty(historyPath))
            {
                return UnknownFolderName;
            }
            string path = historyPath.Replace('/', Separator).TrimStart(Separator);
            string prefix = RootFolderName + Separator;
            if (!path.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return UnknownFolderName;
            }
            string relative = path.Substring(prefix.Length);
            if (relative.StartsWith(ServiceFolderName + Separator, StringComparison.OrdinalIgnoreCase))
            {
                return UnknownFolderName;
            }
            int last = relative.LastIndexOf(Separator);
            dirSubPath = last < 0 ? string.Empty : relative.Substring(0, last).Replace(Separator, System.IO.Path.DirectorySeparatorChar);
            return DataFolderName;
        }
    }
}
