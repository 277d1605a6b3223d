using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Opens the SQLite databases: the engine's own one and one history database per account.
    /// </summary>
    public static class SqliteDatabaseAccessor
    {
        private static readonly BaseDatabaseUtil baseDatabaseUtil = new BaseDatabaseUtil();

        // One instance per database file, so its lock serialises every writer of that file.
        private static readonly Dictionary<string, HistoryDatabase> databases = new Dictionary<string, HistoryDatabase>();

        public static BaseDatabaseUtil BaseDatabaseUtil
        {
            get { return baseDatabaseUtil; }
        }

        public static HistoryDatabase GetDatabaseUtil(BaseConnection connection, bool readOnly)
        {
            return GetDatabaseUtil(connection, null, readOnly);
        }

        /// <summary>
        /// The history database of the connection, created when missing; path overrides its
        /// default place, &lt;settings folder&gt;/history/&lt;connection ID&gt;.db.
        /// </summary>
        public static HistoryDatabase GetDatabaseUtil(BaseConnection connection, string path, bool readOnly)
        {
            path = Path.GetFullPath(path ?? Path.Combine(EngineSettings.DefaultSettingsFolder, "history", connection.ID.ToString("D") + ".db"));
            lock (databases)
            {
                HistoryDatabase database;
                if (!databases.TryGetValue(path, out database))
                {
                    database = new HistoryDatabase(path);
                    databases.Add(path, database);
                }
                return database;
            }
        }

        /// <summary>
        /// The history database as it was before the last rebuild from storage.
        /// </summary>
        public static HistoryDatabase GetDataBaseUtilWithOldHistoryData(BaseConnection connection)
        {
            return GetDatabaseUtil(connection, OldHistoryDataPath(connection), false);
        }

        /// <summary>
        /// Copies the history database aside before a rebuild from storage changes it; the copy's
        /// write time is the time of the rebuild.
        /// </summary>
        public static void KeepOldHistoryData(BaseConnection connection)
        {
            HistoryDatabase history = GetDatabaseUtil(connection, false);
            // A history not made yet is empty: its database is made before the copy.
            history.A(true);
            string oldPath = OldHistoryDataPath(connection);
            System.IO.File.Copy(history.Path, oldPath, true);
            System.IO.File.SetLastWriteTimeUtc(oldPath, DateTime.UtcNow);
        }

        private static string OldHistoryDataPath(BaseConnection connection)
        {
            return Path.Combine(EngineSettings.DefaultSettingsFolder, "history", connection.ID.ToString("D") + ".old.db");
        }
    }
}
