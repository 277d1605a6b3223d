using System;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Backup.Engine.Utils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>One backup file of a database (full, differential or log) in a backup chain.</summary>
    public class BackupFileInfo
    {
        /// <summary>The chain (full backup) the file belongs to.</summary>
        public HistoryEntry Entry { get; set; }

        public MSSQLBackupFileStatus Status { get; set; }

        /// <summary>History database id of the file's version; 0 when it has none.</summary>
        public long Id { get; set; }

        /// <summary>History database id of the backup record; 0 when none was stored.</summary>
        public long DbId { get; set; }

        public string HistoryPath { get; set; }

        public BackupType BackupType { get; set; }

        public DateTime BackupTime { get; set; }

        public DateTime LastModifiedTime { get; set; }

        public long Size { get; set; }

        /// <summary>Number of stored versions of the file.</summary>
        public int Versions { get; set; }

        /// <summary>For a differential made directly: the full backup it is based on.</summary>
        public string DifferentialBasePath { get; set; }

        public DateTime DifferentialBaseBackupTime { get; set; }
    }
}
