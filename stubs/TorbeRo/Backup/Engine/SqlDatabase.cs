// Stand-in for a SQL Server database: the database is one file of the instance folder; a full backup copies it.
using System;
using System.Collections.Generic;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    public class SqlDatabase : BackupTargetInfo
    {
        private static readonly HashSet<string> SystemDatabaseNames =
            new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "master", "model", "msdb", "tempdb" };

        public SqlDatabase(SqlServerConnection server, string name, string filePath)
        {
            Server = server;
            Name = name;
            FilePath = filePath;
        }

        public SqlServerConnection Server { get; private set; }

        public string Name { get; private set; }

        public string FilePath { get; private set; }

        public bool IsSystem
        {
            get { return SystemDatabaseNames.Contains(Name); }
        }

        public override string GetKey()
        {
            return (Server == null ? string.Empty : Server.ServerName) + "\\" + Name;
        }

        /// <summary>
        /// Writes a backup of the database to backupPath. Differential and log backups need the
        /// stand-in's change tracking, which is not designed yet.
        /// </summary>
        public void Backup(BackupType type, string backupPath, bool useCompression, bool verify, bool copyOnly,
            CancellationState cancellation)
        {
            if (type != BackupType.Full)
            {
                throw new NotImplementedException();
            }
            if (!System.IO.File.Exists(FilePath))
            {
                throw new InvalidDatabaseStateException(string.Format("Database '{0}' is not available.", Name));
            }
            System.IO.File.Copy(FilePath, backupPath, true);
            if (verify && new FileInfo(backupPath).Length != new FileInfo(FilePath).Length)
            {
                throw new IOException(string.Format("Backup of database '{0}' failed verification.", Name));
            }
        }
    }
}
