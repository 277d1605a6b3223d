using System;
using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Copies one stored version of a source account to the destination account under the same
    /// history path and backup time, and records it in the destination's history. The version's data
    /// is read with the run's decryption password (an encrypted one fails with InvalidKeyException
    /// when it is wrong) and stored in the form the destination's backup options ask for.
    /// </summary>
    public class StoredVersionCopy : BackupFileWriter
    {
        private readonly BaseConnection source;
        private readonly HistoryDatabase history;
        private readonly FileVersion version;

        public StoredVersionCopy(BaseConnection source, BaseConnection destination, HistoryDatabase history, FileVersion version)
            : base(destination)
        {
            this.source = source;
            this.history = history;
            this.version = version;
            FullName = source.GetCloudDestinationFolder(version.CloudPath);
            Name = System.IO.Path.GetFileName(version.HistoryPath);
            HistoryPath = version.HistoryPath;
            BackupTime = version.BackupDateUTC;
            FileSize = version.CompressedSize;
        }

        public override void Execute()
        {
            string temp = System.IO.Path.GetTempFileName();
            try
            {
                using (Stream input = source.OpenStoredVersion(version.CloudPath))
                using (Stream output = System.IO.File.Create(temp))
                {
                    input.CopyTo(output);
                }
                FileSize = OriginalSize = new FileInfo(temp).Length;
                ModifiedDateUtc = version.ModifyDateUTC;
                FileVersion = new FileVersion
                {
                    HistoryPath = HistoryPath,
                    ModifyDateUTC = version.ModifyDateUTC,
                    OriginalSize = OriginalSize,
                    BackupDateUTC = BackupTime,
                    CloudPath = Connection.StoreVersion(temp, HistoryPath, BackupTime)
                };
                FullName = Connection.GetCloudDestinationFolder(FileVersion.CloudPath);
                FileVersion.CompressedSize = new FileInfo(FullName).Length;
                history.AddVersion(FileVersion);
            }
            finally
            {
                System.IO.File.Delete(temp);
            }
        }
    }
}
