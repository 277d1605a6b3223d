// Stand-in for a SQL Server database: the database is one file of the instance folder; a backup file holds its 8 KB pages (full: all; differential: changed since the last full; log: changed since the last backup), the last full and last backup kept in the instance's .backups folder; a <name>.simple file marks a database in the simple recovery model.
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
        private const int PageSize = 8192;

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
        /// Writes a backup of the database to backupPath: the type, the database length, then
        /// (page index, page) for each page the type takes. A differential or log with no base
        /// throws SqlReBackupException, as the server asks for a full then; a log backup of a
        /// database in the simple recovery model (a &lt;name&gt;.simple file beside it) throws
        /// InvalidRecoveryModelException. A copy-only backup leaves the bases as they were.
        /// </summary>
        public void Backup(BackupType type, string backupPath, bool useCompression, bool verify, bool copyOnly,
            CancellationState cancellation)
        {
            if (!System.IO.File.Exists(FilePath))
            {
                throw new InvalidDatabaseStateException(string.Format("Database '{0}' is not available.", Name));
            }
            if (type == BackupType.LogTransaction && System.IO.File.Exists(Path.ChangeExtension(FilePath, ".simple")))
            {
                throw new InvalidRecoveryModelException(string.Format("Database '{0}' uses the simple recovery model, which allows no log backup.", Name));
            }
            string track = Path.Combine(Path.GetDirectoryName(FilePath), ".backups", Name);
            byte[] data = System.IO.File.ReadAllBytes(FilePath);
            byte[] basis = null;
            if (type != BackupType.Full)
            {
                string basePath = track + (type == BackupType.Differential ? ".full" : ".last");
                if (!System.IO.File.Exists(basePath))
                {
                    throw new SqlReBackupException(string.Format("Database '{0}' has no backup to base a {1} backup on.", Name, type));
                }
                basis = System.IO.File.ReadAllBytes(basePath);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(backupPath));
            using (var writer = new BinaryWriter(System.IO.File.Create(backupPath)))
            {
                writer.Write((int)type);
                writer.Write((long)data.Length);
                for (int page = 0; (long)page * PageSize < data.Length; page++)
                {
                    int offset = page * PageSize, length = Math.Min(PageSize, data.Length - offset);
                    if (basis == null || offset + length > basis.Length || !Same(data, basis, offset, length))
                    {
                        writer.Write(page);
                        writer.Write(data, offset, length);
                    }
                }
            }
            if (verify && ReadBackup(backupPath, basis).Length != data.Length)
            {
                throw new IOException(string.Format("Backup of database '{0}' failed verification.", Name));
            }
            if (!copyOnly)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(track));
                if (type == BackupType.Full)
                {
                    System.IO.File.WriteAllBytes(track + ".full", data);
                }
                System.IO.File.WriteAllBytes(track + ".last", data);
            }
        }

        /// <summary>
        /// The database content a chain of backup files (full first, then in the order made)
        /// rebuilds; a chain not starting with a full throws.
        /// </summary>
        public static byte[] Restore(IEnumerable<string> backupFiles)
        {
            byte[] data = null;
            foreach (string file in backupFiles)
            {
                data = ReadBackup(file, data);
            }
            return data;
        }

        private static byte[] ReadBackup(string backupPath, byte[] data)
        {
            using (var reader = new BinaryReader(System.IO.File.OpenRead(backupPath)))
            {
                var type = (BackupType)reader.ReadInt32();
                long length = reader.ReadInt64();
                if (type != BackupType.Full && data == null)
                {
                    throw new InvalidDatabaseStateException(string.Format("The backup chain starts with a {0} backup ({1}).", type, backupPath));
                }
                Array.Resize(ref data, (int)length);
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    int offset = reader.ReadInt32() * PageSize;
                    reader.Read(data, offset, Math.Min(PageSize, data.Length - offset));
                }
            }
            return data;
        }

        private static bool Same(byte[] a, byte[] b, int offset, int length)
        {
            for (int i = offset; i < offset + length; i++)
            {
                if (a[i] != b[i])
                {
                    return false;
                }
            }
            return true;
        }
    }
}
