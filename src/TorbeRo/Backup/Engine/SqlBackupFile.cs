using System;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// One database backup file made in the local SQL folder, waiting to be uploaded; a failed
    /// backup is kept as a file with no path and a failed status so the reports see it.
    /// </summary>
    public class SqlBackupFile : BackupFileWriter
    {
        public SqlBackupFile(string instanceName, string databaseName, DateTime fullBackupDate, BackupType backupType,
            DateTime backupTime, long size, long id, string localPath, BaseConnection connection,
            BackupFileSettings settings)
            : base(connection)
        {
            InstanceName = instanceName;
            DatabaseName = databaseName;
            FullBackupDate = fullBackupDate;
            BackupType = backupType;
            BackupTime = backupTime;
            FileSize = size;
            Id = id;
            LocalPath = localPath;
            FullName = localPath;
            Name = databaseName;
            Settings = settings;
            if (!string.IsNullOrEmpty(localPath))
            {
                HistoryPath = PathResolver.GetHistoryPath(instanceName, databaseName, System.IO.Path.GetFileName(localPath));
            }
        }

        public SqlBackupFile(string instanceName, string databaseName, DateTime fullBackupDate, BackupType backupType,
            DateTime backupTime, long size, long id, string localPath, BaseConnection connection,
            BackupFileSettings settings, PlanHistory.File historyFile, FileVersion historyVersion)
            : this(instanceName, databaseName, fullBackupDate, backupType, backupTime, size, id, localPath, connection,
                settings)
        {
            HistoryFile = historyFile;
            HistoryVersion = historyVersion;
        }

        public string InstanceName { get; private set; }

        public string DatabaseName { get; private set; }

        /// <summary>Date of the full backup this file belongs to.</summary>
        public DateTime FullBackupDate { get; private set; }

        public BackupType BackupType { get; private set; }

        /// <summary>Id of the version in the local history; -1 when there is none.</summary>
        public long Id { get; private set; }

        public string LocalPath { get; private set; }

        public BackupFileSettings Settings { get; private set; }

        public PlanHistory.File HistoryFile { get; private set; }

        public FileVersion HistoryVersion { get; private set; }

        public bool IsDirectlyBackedupAsDiff { get; set; }

        public string DifferentialBasePath { get; set; }

        public DateTime DifferentialBaseBackupTime { get; set; }

        /// <summary>Made by a parallel (differential or log) job rather than the main run.</summary>
        public bool IsParallel { get; set; }

        public string Message
        {
            get { return Error != null ? Error.Message : StatusDescription; }
        }

        public void SetStatus(OperationStatus status)
        {
            Status = status;
        }

        /// <summary>Run by the upload manager: the upload into the account's history.</summary>
        public override void Execute()
        {
            Upload(SqliteDatabaseAccessor.GetDatabaseUtil(Connection, false), Settings.UseCompression);
        }

        /// <summary>
        /// Uploads the local file to the destination and records the version in counter, in place
        /// of its not-uploaded record (Id); the local file goes. Runs once; a failed backup (no
        /// local path) has nothing to upload.
        /// </summary>
        public void Upload(HistoryDatabase counter, bool useCompression)
        {
            lock (this)
            {
                if (uploaded || string.IsNullOrEmpty(LocalPath))
                {
                    return;
                }
                var upload = new FileVersionUpload(Connection, counter, LocalPath, HistoryPath, BackupTime.ToUniversalTime());
                upload.Execute();
                FileVersion = upload.FileVersion;
                FileSize = upload.FileSize;
                if (Id > 0)
                {
                    counter.DeleteVersion(Id);
                }
                System.IO.File.Delete(LocalPath);
                uploaded = true;
            }
        }

        private bool uploaded;
    }
}
