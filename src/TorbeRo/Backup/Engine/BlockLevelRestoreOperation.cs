using System;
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

        public override SparseStream gB(string containerPath, VolumeInfoCommunication volume, AccessMode accessMode, CacheControlMode cacheControl)
        {
            throw new NotImplementedException();
        }

        public override SparseStream gb(DiskInfoCommunication disk)
        {
            throw new NotImplementedException();
        }

        public override BackupVersion gC(DiskInfoCommunication disk)
        {
            throw new NotImplementedException();
        }

        public override BackupVersion gc(string historyPath, bool throwIfMissing)
        {
            throw new NotImplementedException();
        }
    }
}
