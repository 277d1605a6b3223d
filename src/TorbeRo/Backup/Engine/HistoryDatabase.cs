using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.PlanHistory;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One account's history database (SQLite): files, versions, backup runs and the records of
    /// image, database and machine backups.
    /// </summary>
    public class HistoryDatabase : TorbeRo.Backup.Engine.Plan.PlanTracker
    {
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

        public int a(BaseConnection connection)
        {
            return GetConnectionId(connection);
        }

        public void a(int destinationId)
        {
            SetDestinationId(destinationId);
        }

        public int GetConnectionId(BaseConnection connection)
        {
            throw new NotImplementedException();
        }

        public int GetMaxConnection(BaseConnection connection)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Bytes stored for the account.
        /// </summary>
        public long A(bool includeDeleted)
        {
            throw new NotImplementedException();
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
            throw new NotImplementedException();
        }

        public void A(string fileName, long fileId)
        {
            throw new NotImplementedException();
        }

        public void A(List<VMFile> files)
        {
            throw new NotImplementedException();
        }

        public void A(BaseVMBackupData backupData, List<VMFile> files)
        {
            throw new NotImplementedException();
        }

        public File FindFile(string historyPath)
        {
            return GetFile(historyPath);
        }

        public File GetFile(string historyPath)
        {
            throw new NotImplementedException();
        }

        public FileVersion GetVersion(long? id)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<FileVersion> GetVersions(int runId, int destinationConnectionId, int sourceConnectionId)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<FileVersion> GetExportVersions(int runId)
        {
            throw new NotImplementedException();
        }

        public long AddBackupVersion(string path, TorbeRo.Backup.Engine.Utils.BackupType type, string databaseName, DateTime createdLocal, string instanceName)
        {
            throw new NotImplementedException();
        }

        public void DeleteVersion(long id)
        {
            throw new NotImplementedException();
        }

        public bool IsFolderDeleted(string historyPath)
        {
            throw new NotImplementedException();
        }

        public void MarkDeletedFolders(string historyPath)
        {
            throw new NotImplementedException();
        }

        public void DeleteEmptyFolders(string historyPath)
        {
            throw new NotImplementedException();
        }

        public void AddBackupData(ExchangeBackupData backupData, bool replace)
        {
            throw new NotImplementedException();
        }

        public void SaveDatabaseBackupData(ExchangeBackupData backupData)
        {
            throw new NotImplementedException();
        }

        public void AddPGBackupData(PostgreSQLBackupData backupData)
        {
            throw new NotImplementedException();
        }

        public void SaveBackupData(DiskImageBackupData backupData)
        {
            throw new NotImplementedException();
        }

        public void SetCurrentBackup(SystemImageBackupData backupData)
        {
            throw new NotImplementedException();
        }

        public DiskImageBackupData a(FileVersion version)
        {
            throw new NotImplementedException();
        }

        public string GetConfigText(long backupId)
        {
            throw new NotImplementedException();
        }

        public List<BaseVMBackupData> GetVmBackups(string host, TorbeRo.Backup.Engine.Status.HostType hostType, string vmName)
        {
            throw new NotImplementedException();
        }
    }
}
