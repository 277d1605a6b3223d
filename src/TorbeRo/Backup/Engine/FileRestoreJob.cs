using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine.Cloud.Connection;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Restores a disk image whose parts were stored as whole files (not block level): the parts
    /// are found as the block-level restore finds them, and each is read as it is stored.
    /// </summary>
    public class FileRestoreJob : BlockLevelRestoreOperation
    {
        private readonly BaseConnection connection;

        public FileRestoreJob(HistoryComparer transfer, DiskImageBackupData backupData, BaseConnection connection, CancellationState cancellation)
            : base(transfer, backupData, null, connection, null, false, cancellation, false)
        {
            this.connection = connection;
        }

        public override SparseStream OpenVolume(string containerPath, VolumeInfoCommunication volume, AccessMode accessMode, CacheControlMode cacheControl)
        {
            return SparseStream.FromStream(connection.OpenStoredVersion(GetFileVersion(containerPath, true).CloudPath), Ownership.Dispose);
        }
    }
}
