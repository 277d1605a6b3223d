using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>
    /// A storage destination account. Members that depend on how versions are laid out in
    /// the storage are left to the concrete connections.
    /// </summary>
    public abstract class BaseConnection
    {
        public const string DifferentialDataFileName = "$diff$";

        public enum BlockLevelFilePurpose
        {
            Backup,
            Restore,
            SnapshotTime
        }

        public enum BlockLevelFileMode
        {
            Default,
            Prepare
        }

        public enum ProcessDeleteFlags
        {
            ProcessTargetOnly
        }

        public enum CompareMode
        {
            Weak
        }

        protected IBackupFileSettings BackupSettings;
        protected bool UseAdvancedMode;
        protected bool RestoreLimited;
        protected GlacierRestoreTiers RestoreTier;
        protected long ChunkSize = -1L;

        public Guid ID { get; set; }

        public string DisplayName { get; set; }

        public string BackupPath { get; set; }

        public string BackupPrefix
        {
            get { return string.IsNullOrEmpty(BackupPath) ? string.Empty : BackupPath.TrimEnd('/') + "/"; }
        }

        public string Bucket { get; set; }

        public string CloudType { get; set; }

        public bool IsRestoreOnly { get; set; }

        public bool CostThresholdEnabled { get; set; }

        public bool CostShowEstimation { get; set; }

        public double CostThreshold { get; set; }

        public double CostPriceGB { get; set; }

        public bool UseParallelDownload { get; set; }

        public virtual bool IsSupportSignedUrl
        {
            get { return false; }
        }

        public virtual bool IsSupportSimpleDifferential
        {
            get { return true; }
        }

        public virtual bool IsSupportAdvancedDifferential
        {
            get { return true; }
        }

        public virtual bool IsSupportDetailedReport
        {
            get { return true; }
        }

        public virtual bool IsSyntheticSupported
        {
            get { return false; }
        }

        public virtual bool IsSupportMultiDelete
        {
            get { return false; }
        }

        public virtual bool IsSupportDelete
        {
            get { return true; }
        }

        public abstract TorbeRo.Backup.Engine.WebService.CloudStorageProvider GetCloudStorageProviderType { get; }

        public static bool IsMBSConnection(BaseConnection connection)
        {
            return connection is SGConnection;
        }

        public virtual void SetChunkSize(long size)
        {
            ChunkSize = size;
        }

        public virtual object GetSettings()
        {
            return null;
        }

        public virtual void SetCloudOptions()
        {
        }

        public virtual void SetBackupOptions(bool advancedMode, IBackupFileSettings settings)
        {
            UseAdvancedMode = advancedMode;
            BackupSettings = settings;
        }

        public virtual void SetRestoreOptions(bool limitRestore, GlacierRestoreTiers tier)
        {
            RestoreLimited = limitRestore;
            RestoreTier = tier;
        }

        public abstract CloudPath GetCloudPath(CloudPathRequest request);

        public abstract CloudPath GetCloudPath(VersionPathInfo version);

        public abstract string GetCloudDestinationFolder(string cloudPath);

        public abstract string GetRootFolderPath(bool includePrefix);

        public abstract StorageServer GetServer();

        public abstract StoredFile GetBlockLevel2File(IBackupVersion version, BlockLevelFilePurpose mode);

        public StoredFile GetBlockLevel2File(IBackupVersion version, BlockLevelFileMode mode)
        {
            return GetBlockLevel2File(version, mode == BlockLevelFileMode.Prepare ? BlockLevelFilePurpose.Restore : BlockLevelFilePurpose.Backup);
        }

        public StoredFile GetBlockLevel2File(IBackupVersion version, ProcessDeleteFlags flags)
        {
            return GetBlockLevel2File(version, BlockLevelFilePurpose.Backup);
        }

        public StoredFile GetBlockLevel2File(IBackupVersion version, CompareMode mode)
        {
            return GetBlockLevel2File(version, BlockLevelFilePurpose.Backup);
        }

        public virtual CommandArgs GetDeleteCommandEventArgs(BrowseItem item)
        {
            throw new NotImplementedException();
        }

        public virtual CommandArgs GetDeleteCommandEventArgs(HistoryItem item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Deletes the stored data of one version, given its stored path (FileVersion.CloudPath).
        /// </summary>
        public virtual void DeleteStoredVersion(string cloudPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Stores a local file as a new version of a history path and returns its stored path.
        /// </summary>
        public virtual string StoreVersion(string localPath, string historyPath, DateTime backupTimeUtc)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens the stored data of one version for reading, given its stored path (FileVersion.CloudPath).
        /// </summary>
        public virtual System.IO.Stream OpenStoredVersion(string cloudPath)
        {
            throw new NotSupportedException();
        }
    }
}
