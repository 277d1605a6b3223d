using System;
using System.Linq;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores a disk image stored at block level: each volume and boot record is read through a
    /// BlockLevelStream over its stored versions.
    /// </summary>
    public class BlockLevelRestoreOperation : DiskRestorer
    {
        private readonly HistoryComparer transfer;
        private readonly DiskImageBackupData backupData;
        private readonly HistoryDatabase counter;
        private readonly BaseConnection connection;
        private readonly EncryptionKeyProvider keyProvider;
        private readonly bool skipLostRevisions;
        private readonly CancellationState cancellation;
        private readonly bool fileLevel;

        public BlockLevelRestoreOperation(HistoryComparer transfer, DiskImageBackupData backupData, HistoryDatabase counter, BaseConnection connection, EncryptionKeyProvider keyProvider, bool skipLostRevisions, CancellationState cancellation, bool fileLevel)
        {
            this.transfer = transfer;
            this.backupData = backupData;
            this.counter = counter;
            this.connection = connection;
            this.keyProvider = keyProvider;
            this.skipLostRevisions = skipLostRevisions;
            this.cancellation = cancellation;
            this.fileLevel = fileLevel;
        }

        /// <summary>Reads the volume's image as the backup stored it.</summary>
        public override SparseStream OpenVolume(string containerPath, VolumeInfoCommunication volume, AccessMode accessMode, CacheControlMode cacheControl)
        {
            return new BlockLevelStream(keyProvider, new VersionSource(connection, null, GetFileVersion(containerPath, true), counter, null), accessMode);
        }

        public override SparseStream OpenBootRecord(DiskInfoCommunication disk)
        {
            return OpenVolume(VolumePathResolver.BootRecord(disk.DiskId, HistoryPathHelper.DiskImageFolderName), null, AccessMode.Read, null);
        }

        public override BackupVersion GetBootRecordVersion(DiskInfoCommunication disk)
        {
            return GetFileVersion(VolumePathResolver.BootRecord(disk.DiskId, HistoryPathHelper.DiskImageFolderName), false);
        }

        /// <summary>The version of a stored file that the backup's metadata lists.</summary>
        public override BackupVersion GetFileVersion(string historyPath, bool throwIfMissing)
        {
            // Block-level parts are kept in the history under their path as given ("DiskImage/..."), which the comparer's lookup (a "/" form) does not find.
            DiskImageFile file = backupData.Files.FirstOrDefault(f => f.HistoryPath == historyPath);
            PlanHistory.File stored = file == null ? null : transfer.B().GetFile(historyPath);
            FileVersion record = stored == null ? null : stored.Versions.FirstOrDefault(v => v.DBId == file.DatabaseID);
            BackupVersion version = record == null ? null : new FileVersionRecord(transfer, record);
            if (version == null && throwIfMissing)
            {
                throw new DiskImageException(historyPath);
            }
            return version;
        }
    }
}
