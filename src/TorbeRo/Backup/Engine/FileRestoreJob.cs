using System;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores a disk image whose parts were stored as whole files (not block level).
    /// </summary>
    public class FileRestoreJob : DiskRestorer
    {
        private readonly HistoryComparer transfer;
        private readonly DiskImageBackupData backupData;
        private readonly BaseConnection connection;
        private readonly CancellationState cancellation;

        public FileRestoreJob(HistoryComparer transfer, DiskImageBackupData backupData, BaseConnection connection, CancellationState cancellation)
        {
            this.transfer = transfer;
            this.backupData = backupData;
            this.connection = connection;
            this.cancellation = cancellation;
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
