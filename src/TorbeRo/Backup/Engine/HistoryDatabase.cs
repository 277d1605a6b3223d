using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.PlanHistory;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One account's history database (SQLite): files, versions, backup runs and the records of
    /// image, database and machine backups. The file is &lt;settings folder&gt;/history/&lt;connection
    /// ID&gt;.db (SqliteDatabaseAccessor), created with its tables on first open. Tables:
    /// connections (the ids GetConnectionId hands out), files (history path, the time the source
    /// file was found deleted) and versions (file, stored size, original size, source modify time,
    /// backup time, stored path, status 0 complete / 1 broken, block level: null not, 1 full, 0 changed blocks). Times are UTC ticks.
    /// </summary>
    public class HistoryDatabase : TorbeRo.Backup.Engine.Plan.PlanTracker
    {
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS connections (id INTEGER PRIMARY KEY, guid TEXT NOT NULL UNIQUE);" +
            "CREATE TABLE IF NOT EXISTS files (id INTEGER PRIMARY KEY, path TEXT NOT NULL UNIQUE, deleted_utc INTEGER);" +
            "CREATE TABLE IF NOT EXISTS versions (id INTEGER PRIMARY KEY, file_id INTEGER NOT NULL REFERENCES files(id), " +
            "size INTEGER NOT NULL, original_size INTEGER, modified_utc INTEGER NOT NULL, backup_utc INTEGER NOT NULL, " +
            "stored_path TEXT, status INTEGER NOT NULL DEFAULT 0, block_level INTEGER);" +
            "CREATE INDEX IF NOT EXISTS versions_file ON versions(file_id);" +
            "CREATE TABLE IF NOT EXISTS disk_image_backups (id INTEGER PRIMARY KEY, saved_utc INTEGER NOT NULL, data TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS system_image_backups (id INTEGER PRIMARY KEY, saved_utc INTEGER NOT NULL, data TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS vm_backups (id INTEGER PRIMARY KEY, host TEXT, vm_name TEXT NOT NULL, type TEXT NOT NULL, data TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS exchange_backups (database TEXT NOT NULL, created_utc INTEGER NOT NULL, data TEXT NOT NULL, PRIMARY KEY (database, created_utc));" +
            "CREATE TABLE IF NOT EXISTS pg_backups (id INTEGER PRIMARY KEY, saved_utc INTEGER NOT NULL, data TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS database_backups (id INTEGER PRIMARY KEY, host TEXT, name TEXT, database_id TEXT, tag TEXT, type TEXT, " +
            "start_utc INTEGER NOT NULL, end_utc INTEGER NOT NULL, bytes INTEGER NOT NULL, compressed INTEGER NOT NULL, encrypted INTEGER NOT NULL);";

        private const string VersionColumns =
            "SELECT v.id, f.path, v.size, v.original_size, v.modified_utc, v.backup_utc, v.stored_path, v.status, v.file_id, v.block_level FROM versions v JOIN files f ON f.id = v.file_id ";

        private readonly object sync = new object();

        // Folders the empty-folder pass has handled in this process (RemoveDir runs once per folder).
        private readonly HashSet<string> processedFolders = new HashSet<string>();

        public HistoryDatabase(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }

        public string TocFileNameWithoutExtention
        {
            get { return System.IO.Path.GetFileNameWithoutExtension(Path); }
        }

        /// <summary>
        /// The parallel-connection limit in force for uploads.
        /// </summary>
        public int MaxConnectionNumber { get; private set; }

        /// <summary>
        /// The destination (connection id) that records are written for.
        /// </summary>
        public int DestinationId { get; private set; }

        public void SetMaxConnectionNumber(int value)
        {
            MaxConnectionNumber = value;
        }

        public int GetDestinationId(BaseConnection connection)
        {
            return GetConnectionId(connection);
        }

        public void SetDestinationId(int id)
        {
            DestinationId = id;
        }

        public int GetConnectionId(BaseConnection connection)
        {
            string guid = connection.ID.ToString("D");
            return Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT OR IGNORE INTO connections (guid) VALUES (?)", guid))
                {
                    insert.ExecuteNonQuery();
                }
                using (DatabaseCommand select = db.Command("SELECT id FROM connections WHERE guid = ?", guid))
                {
                    return Convert.ToInt32(select.ExecuteScalar());
                }
            });
        }

        /// <summary>
        /// No per-connection limit is stored: the limit in force stays.
        /// </summary>
        public int GetMaxConnection(BaseConnection connection)
        {
            return MaxConnectionNumber;
        }

        /// <summary>
        /// Bytes stored for the account; files found deleted at the source count only when asked.
        /// </summary>
        public long A(bool includeDeleted)
        {
            string sql = "SELECT COALESCE(SUM(v.size), 0) FROM versions v JOIN files f ON f.id = v.file_id" +
                (includeDeleted ? string.Empty : " WHERE f.deleted_utc IS NULL");
            return Run(db =>
            {
                using (DatabaseCommand command = db.Command(sql))
                {
                    return Convert.ToInt64(command.ExecuteScalar());
                }
            });
        }

        public long GetTotalSize(bool includeDeleted)
        {
            return A(includeDeleted);
        }

        /// <summary>
        /// Bytes stored over the given accounts.
        /// </summary>
        public long A(IEnumerable<BaseConnection> accounts)
        {
            return accounts.Sum(account => SqliteDatabaseAccessor.GetDatabaseUtil(account, false).A(true));
        }

        public File FindFile(string historyPath)
        {
            return GetFile(historyPath);
        }

        /// <summary>
        /// The file with its versions (oldest first), or null when the history has none.
        /// </summary>
        public File GetFile(string historyPath)
        {
            return Run(db => ReadFiles(db, "WHERE f.path = ?", historyPath).FirstOrDefault());
        }

        /// <summary>
        /// Every file of the history with its versions.
        /// </summary>
        public List<File> GetFiles()
        {
            return Run(db => ReadFiles(db, string.Empty));
        }

        public FileVersion GetVersion(long? id)
        {
            if (!id.HasValue)
            {
                return null;
            }
            return Run(db => ReadVersions(db, "WHERE v.id = ?", id.Value).FirstOrDefault());
        }

        /// <summary>
        /// Records a stored version; the file row is made when missing (and is no longer marked
        /// deleted). A BackupDateUTC left unset means now. Returns the new id, also set as
        /// version.DBId.
        /// </summary>
        public long AddVersion(FileVersion version)
        {
            if (version.BackupDateUTC == DateTime.MinValue)
            {
                version.BackupDateUTC = DateTime.UtcNow;
            }
            version.DBId = Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT INTO files (path) VALUES (?) ON CONFLICT (path) DO UPDATE SET deleted_utc = NULL", version.HistoryPath))
                {
                    insert.ExecuteNonQuery();
                }
                using (DatabaseCommand insert = db.Command(
                    "INSERT INTO versions (file_id, size, original_size, modified_utc, backup_utc, stored_path, status, block_level) " +
                    "SELECT id, ?, ?, ?, ?, ?, ?, ? FROM files WHERE path = ?",
                    version.CompressedSize, version.OriginalSize, ToTicks(version.ModifyDateUTC), ToTicks(version.BackupDateUTC),
                    version.CloudPath, version.IsBroken ? 1 : 0, version.IsBlockLevelFullVersion, version.HistoryPath))
                {
                    insert.ExecuteNonQuery();
                }
                return db.Connection.LastInsertRowId;
            });
            return version.DBId;
        }

        /// <summary>
        /// Notes that the source file is gone (null: it is back); retention purges it after the
        /// plan's delay.
        /// </summary>
        public void MarkDeleted(string historyPath, DateTime? deletedUtc)
        {
            Run(db =>
            {
                using (DatabaseCommand update = db.Command("UPDATE files SET deleted_utc = ? WHERE path = ?",
                    deletedUtc.HasValue ? (object)ToTicks(deletedUtc.Value) : null, historyPath))
                {
                    return update.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// Sets the stored size of a version (a rebuild from storage found another one).
        /// </summary>
        public void SetVersionSize(long id, long size)
        {
            Run(db =>
            {
                using (DatabaseCommand update = db.Command("UPDATE versions SET size = ? WHERE id = ?", size, id))
                {
                    return update.ExecuteNonQuery();
                }
            });
        }

        /// <summary>
        /// The versions this account's history recorded since the run started (the run's versions, all stored
        /// on this destination); the other connection keeps its own history.
        /// </summary>
        public IEnumerable<FileVersion> GetVersions(int runId, int destinationConnectionId, int sourceConnectionId)
        {
            return Run(db => ReadVersions(db, "WHERE v.backup_utc >= ?", SqliteDatabaseAccessor.BaseDatabaseUtil.GetCreationTime(runId)));
        }

        public IEnumerable<FileVersion> GetExportVersions(int runId)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Records a database backup file made in the local folder and not uploaded yet: a version
        /// with no stored path (its type is in the file name). Returns the version id.
        /// </summary>
        public long AddBackupVersion(string path, TorbeRo.Backup.Engine.Utils.BackupType type, string databaseName, DateTime createdLocal, string instanceName)
        {
            return AddVersion(new FileVersion
            {
                HistoryPath = PathResolver.GetHistoryPath(instanceName, databaseName, System.IO.Path.GetFileName(path)),
                ModifyDateUTC = createdLocal,
                BackupDateUTC = createdLocal,
                CompressedSize = new System.IO.FileInfo(path).Length
            });
        }

        /// <summary>
        /// Removes a version; a file left without versions goes too.
        /// </summary>
        public void DeleteVersion(long id)
        {
            Run(db =>
            {
                using (DatabaseCommand delete = db.Command("DELETE FROM versions WHERE id = ?", id))
                {
                    delete.ExecuteNonQuery();
                }
                using (DatabaseCommand delete = db.Command("DELETE FROM files WHERE NOT EXISTS (SELECT 1 FROM versions v WHERE v.file_id = files.id)"))
                {
                    return delete.ExecuteNonQuery();
                }
            });
        }

        public bool IsFolderDeleted(string historyPath)
        {
            lock (processedFolders)
            {
                return processedFolders.Contains(historyPath);
            }
        }

        public void MarkDeletedFolders(string historyPath)
        {
            lock (processedFolders)
            {
                processedFolders.Add(historyPath);
            }
        }

        /// <summary>
        /// Folders are not rows of this history (a file row goes with its last version), so no
        /// empty folder record is left to delete.
        /// </summary>
        public void DeleteEmptyFolders(string historyPath)
        {
        }

        public void A(string fileName, long fileId)
        {
            throw new NotImplementedException();
        }

        /// <summary>Gives each machine file without a version id its path's latest recorded version.</summary>
        public void FillVmFileVersions(List<VMFile> files)
        {
            foreach (VMFile file in files.Where(f => f.FileVersionID == 0))
            {
                FileVersion last = GetFile(file.HistoryPath)?.Versions.LastOrDefault();
                if (last != null)
                {
                    file.FileVersionID = last.DBId;
                    file.DateModifiedUTC = last.ModifyDateUTC;
                }
            }
        }

        /// <summary>Records a machine backup (as its XML, with its files) in the history; sets its DBID.</summary>
        public void AddVmBackup(BaseVMBackupData backupData, List<VMFile> files)
        {
            backupData.Files = files;
            var text = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(backupData.GetType()).Serialize(text, backupData);
            backupData.DBID = Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT INTO vm_backups (host, vm_name, type, data) VALUES (?, ?, ?, ?)",
                    (backupData as TorbeRo.Backup.Engine.Plan.VM.VMBackupData)?.HostName ?? backupData.HostName, backupData.MachineName, backupData.GetType().FullName, text.ToString()))
                {
                    insert.ExecuteNonQuery();
                }
                return db.Connection.LastInsertRowId;
            });
        }

        /// <summary>Records an Exchange database backup (as its XML, files included); replace: a record of the same backup is updated.</summary>
        public void AddBackupData(ExchangeBackupData backupData, bool replace)
        {
            var text = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(ExchangeBackupData)).Serialize(text, backupData);
            Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT OR " + (replace ? "REPLACE" : "IGNORE") + " INTO exchange_backups (database, created_utc, data) VALUES (?, ?, ?)",
                    backupData.StorageGroupName + "\\" + backupData.DatabaseName, ToTicks(backupData.CreateDateUTC), text.ToString()))
                {
                    return insert.ExecuteNonQuery();
                }
            });
        }

        public void SaveDatabaseBackupData(ExchangeBackupData backupData)
        {
            AddBackupData(backupData, true);
        }

        /// <summary>Records one database backup run (Oracle): the database, the kind, when and how many bytes.</summary>
        public void AddDatabaseBackup(string host, string name, string databaseId, string tag, string type, DateTime startUtc, DateTime endUtc,
            long bytes, bool compressed, bool encrypted)
        {
            Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT INTO database_backups (host, name, database_id, tag, type, start_utc, end_utc, bytes, compressed, encrypted) " +
                    "VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", host, name, databaseId, tag, type, ToTicks(startUtc), ToTicks(endUtc), bytes, compressed ? 1 : 0, encrypted ? 1 : 0))
                {
                    return insert.ExecuteNonQuery();
                }
            });
        }

        /// <summary>Records a PostgreSQL backup's description (as its XML) in the history.</summary>
        public void AddPGBackupData(PostgreSQLBackupData backupData)
        {
            SaveXml("pg_backups", backupData);
        }

        /// <summary>Records a disk-image backup's metadata (as its XML) in the history.</summary>
        public void SaveBackupData(DiskImageBackupData backupData)
        {
            SaveXml("disk_image_backups", backupData);
        }

        /// <summary>Records a system image backup's metadata (as its XML) in the history.</summary>
        public void SetCurrentBackup(SystemImageBackupData backupData)
        {
            SaveXml("system_image_backups", backupData);
        }

        /// <summary>Inserts the data's XML into a table of (saved_utc, data) rows (table: a constant of this class).</summary>
        private void SaveXml<T>(string table, T backupData)
        {
            var text = new System.IO.StringWriter();
            new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(text, backupData);
            Run(db =>
            {
                using (DatabaseCommand insert = db.Command("INSERT INTO " + table + " (saved_utc, data) VALUES (?, ?)", ToTicks(DateTime.UtcNow), text.ToString()))
                {
                    return insert.ExecuteNonQuery();
                }
            });
        }

        public DiskImageBackupData GetBackupData(FileVersion version)
        {
            throw new NotImplementedException();
        }

        public string GetConfigText(long backupId)
        {
            return ReadVmBackups("WHERE id = ?", backupId).Select(b => b.VMConfig).FirstOrDefault();
        }

        /// <summary>The recorded backups of a machine of a host, oldest first.</summary>
        public List<BaseVMBackupData> GetVmBackups(string host, TorbeRo.Backup.Engine.Status.HostType hostType, string vmName)
        {
            return ReadVmBackups("WHERE host = ? AND vm_name = ?", host, vmName);
        }

        private List<BaseVMBackupData> ReadVmBackups(string where, params object[] values)
        {
            return Run(db =>
            {
                var backups = new List<BaseVMBackupData>();
                using (DatabaseCommand select = db.Command("SELECT id, type, data FROM vm_backups " + where + " ORDER BY id", values))
                using (SQLiteDataReader reader = select.Read())
                {
                    while (reader.Read())
                    {
                        var serializer = new System.Xml.Serialization.XmlSerializer(Type.GetType(reader.GetString(1)));
                        var backup = (BaseVMBackupData)serializer.Deserialize(new System.IO.StringReader(reader.GetString(2)));
                        backup.DBID = reader.GetInt64(0);
                        backups.Add(backup);
                    }
                }
                return backups;
            });
        }

        private T Run<T>(Func<DatabaseConnection, T> action)
        {
            lock (sync)
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Path)));
                using (DatabaseConnection db = new DatabaseConnection(Path, false))
                {
                    using (DatabaseCommand schema = db.Command(Schema))
                    {
                        schema.ExecuteNonQuery();
                    }
                    return action(db);
                }
            }
        }

        private static List<File> ReadFiles(DatabaseConnection db, string where, params object[] values)
        {
            var files = new List<File>();
            using (DatabaseCommand command = db.Command("SELECT f.id, f.path, f.deleted_utc FROM files f " + where + " ORDER BY f.path", values))
            using (SQLiteDataReader reader = command.Read())
            {
                while (reader.Read())
                {
                    files.Add(new File(reader.GetString(1))
                    {
                        DBId = reader.GetInt64(0),
                        DeletedDateUTC = reader.IsDBNull(2) ? (DateTime?)null : FromTicks(reader.GetInt64(2))
                    });
                }
            }
            Dictionary<long, File> byId = files.ToDictionary(f => f.DBId);
            string versionWhere = files.Count == 1 ? "WHERE v.file_id = ?" : string.Empty;
            object[] versionValues = files.Count == 1 ? new object[] { files[0].DBId } : new object[0];
            if (files.Count > 0)
            {
                foreach (FileVersion version in ReadVersions(db, versionWhere, versionValues))
                {
                    File file;
                    if (byId.TryGetValue(version.File.DBId, out file))
                    {
                        version.File = file;
                        file.Versions.Add(version);
                    }
                }
            }
            return files;
        }

        private static List<FileVersion> ReadVersions(DatabaseConnection db, string where, params object[] values)
        {
            var versions = new List<FileVersion>();
            using (DatabaseCommand command = db.Command(VersionColumns + where + " ORDER BY v.id", values))
            using (SQLiteDataReader reader = command.Read())
            {
                while (reader.Read())
                {
                    versions.Add(new FileVersion
                    {
                        DBId = reader.GetInt64(0),
                        HistoryPath = reader.GetString(1),
                        CompressedSize = reader.GetInt64(2),
                        OriginalSize = reader.IsDBNull(3) ? (long?)null : reader.GetInt64(3),
                        ModifyDateUTC = FromTicks(reader.GetInt64(4)),
                        BackupDateUTC = FromTicks(reader.GetInt64(5)),
                        CloudPath = reader.IsDBNull(6) ? null : reader.GetString(6),
                        IsBroken = reader.GetInt32(7) != 0,
                        File = new File { DBId = reader.GetInt64(8) },
                        IsBlockLevelFullVersion = reader.IsDBNull(9) ? (bool?)null : reader.GetBoolean(9)
                    });
                }
            }
            return versions;
        }

        private static long ToTicks(DateTime time)
        {
            return (time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time).Ticks;
        }

        private static DateTime FromTicks(long ticks)
        {
            return new DateTime(ticks, DateTimeKind.Utc);
        }
    }
}
