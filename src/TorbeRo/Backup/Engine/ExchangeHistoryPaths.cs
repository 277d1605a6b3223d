/*
 * Builds backslash-separated history paths for Exchange data files, logs and backup.xml metadata
 * from host, owner and database names, optionally prefixed with the Exchange root folder.
 */
namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// History paths of Exchange backups: Exchange\host\storage group\database\...
    /// </summary>
    public static class ExchangeHistoryPaths
    {
        private const string RootFolder = "Exchange";
        private const string LogsFolder = "Logs";
        private const string MetadataFileName = "backup.xml";

        private static string Join(bool withRoot, params string[] parts)
        {
            // Null and empty parts are dropped: host "srv", group null, database "db" and file
            // "a.edb" with the root give Exchange\srv\db\a.edb.
            string path = string.Join("\\", System.Array.FindAll(parts, p => !string.IsNullOrEmpty(p)));
            // With the root and no parts left, the result is "Exchange\" with a trailing
            // separator.
            return withRoot ? RootFolder + "\\" + path : path;
        }

        public static string ConstructDataFileHistoryPath(bool withRoot, string host, string storageGroup, string database, string fileName)
        {
            return Join(withRoot, host, storageGroup, database, fileName);
        }

        /// <summary>
        /// Logs of a database, or of a whole storage group when isDatabase is false.
        /// </summary>
        public static string ConstructLogsHistoryPath(bool withRoot, string host, string owner, bool isDatabase, string fileName = null)
        {
            return Join(withRoot, host, owner, LogsFolder, fileName);
        }

        public static string ConstructMetadataHistoryPath(bool withRoot, string host, string storageGroup, string database)
        {
            return Join(withRoot, host, storageGroup, database, MetadataFileName);
        }
    }
}
