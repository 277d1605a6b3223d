using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Opens the SQLite databases: the engine's own one and one history database per account.
    /// </summary>
    public static class SqliteDatabaseAccessor
    {
        private static readonly BaseDatabaseUtil baseDatabaseUtil = new BaseDatabaseUtil();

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
        /// default place.
        /// </summary>
        public static HistoryDatabase GetDatabaseUtil(BaseConnection connection, string path, bool readOnly)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The history database as it was before the last rebuild from storage.
        /// </summary>
        public static HistoryDatabase GetDataBaseUtilWithOldHistoryData(BaseConnection connection)
        {
            throw new NotImplementedException();
        }
    }
}
