using System;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Stores one local file as a new version through the connection and records the version in
    /// the history database.
    /// </summary>
    public class FileVersionUpload : BackupFileWriter
    {
        private readonly HistoryDatabase history;
        private readonly string localPath;

        public FileVersionUpload(BaseConnection connection, HistoryDatabase history, string localPath, string historyPath,
            DateTime backupTimeUtc)
            : base(connection)
        {
            this.history = history;
            this.localPath = localPath;
            FullName = localPath;
            Name = System.IO.Path.GetFileName(localPath);
            HistoryPath = historyPath;
            BackupTime = backupTimeUtc;
            // A missing file (an Exchange data file not found) fails when the item runs.
            FileSize = System.IO.File.Exists(localPath) ? new FileInfo(localPath).Length : 0;
            ModifiedDateUtc = new FileInfo(localPath).LastWriteTimeUtc;
        }

        public override void Execute()
        {
            FileInfo info = new FileInfo(localPath);
            ModifiedDateUtc = info.LastWriteTimeUtc;
            FileSize = OriginalSize = info.Length;
            FileVersion = new FileVersion
            {
                HistoryPath = HistoryPath,
                ModifyDateUTC = ModifiedDateUtc,
                OriginalSize = OriginalSize,
                BackupDateUTC = BackupTime,
                CloudPath = Connection.StoreVersion(localPath, CloudLocation + HistoryPath, BackupTime)
            };
            // From here the item's full name is where the version is stored.
            FullName = Connection.GetCloudDestinationFolder(FileVersion.CloudPath);
            FileVersion.CompressedSize = new FileInfo(FullName).Length;
            history.AddVersion(FileVersion);
        }
    }
}
