using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>Finds the stored PostgreSQL backups of an account from their description files.</summary>
    public class PostgreSqlBackupLocator
    {
        private readonly BaseConnection connection;
        private readonly string accountPath;

        private PostgreSqlBackupLocator(BaseConnection connection, string accountPath)
        {
            this.connection = connection;
            this.accountPath = accountPath;
        }

        public static PostgreSqlBackupLocator Create(BaseConnection connection, string accountPath)
        {
            return new PostgreSqlBackupLocator(connection, accountPath);
        }

        /// <summary>
        /// The newest backup made at or before pointInTime (local time unless its kind says UTC), or
        /// null, read from the stored versions of the backup description file.
        /// </summary>
        public PostgreSqlBackupSet GetPostgreSQLSnapshot(DateTime pointInTime)
        {
            PostgreSQLBackupData newest = StoredDescription.Newest<PostgreSQLBackupData>(connection,
                "/" + PostgreSqlFileNames.BuildEngineFileInfo(true, PostgreSqlFileNames.MakeBackupServiceInfo()).Replace('\\', '/'),
                data => data.CreateDateUTC, pointInTime.ToUniversalTime());
            return newest == null ? null : new PostgreSqlBackupSet(newest);
        }
    }
}
