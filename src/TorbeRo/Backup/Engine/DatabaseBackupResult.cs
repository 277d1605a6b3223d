using System;
using TorbeRo.Backup.Engine.Cloud.Operation;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>The outcome of one database backup or restore, as sent in reports.</summary>
    public class DatabaseBackupResult
    {
        public string DatabaseName { get; set; }

        public BackupType BackupType { get; set; }

        public DateTime BackupTime { get; set; }

        public OperationStatus Status { get; set; }

        public string Message { get; set; }

        public long Size { get; set; }
    }
}
