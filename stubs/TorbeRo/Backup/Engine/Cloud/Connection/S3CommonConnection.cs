// Stand-in for an S3-compatible cloud storage account (S3, Glacier, Backblaze B2, the storage gateway): the
// account's bucket is a folder under EngineSettings.CloudStorageFolder, holding the stored versions as a local
// folder account (FileSystemConnection) keeps them; each storage member is that account's. An empty bucket name
// or a bucket folder that does not exist is refused, as the storage refuses them.
using System;
using System.IO;
using TorbeRo.Backup.Engine.Status;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class S3CommonConnection : BaseConnection
    {
        public string ServicePoint { get; set; }

        public bool UseSSL { get; set; }

        /// <summary>The bucket's folder, as a local folder account with this account's backup path and backup options.</summary>
        private FileSystemConnection Storage
        {
            get
            {
                if (string.IsNullOrEmpty(Bucket))
                {
                    throw new InvalidBucketNameException("The bucket name is empty.");
                }

                string bucketFolder = Path.Combine(EngineSettings.Instance.CloudStorageFolder, Bucket);
                if (!Directory.Exists(bucketFolder))
                {
                    throw new ContainerDoesNotExistException("The bucket '" + Bucket + "' does not exist.");
                }

                var storage = new FileSystemConnection { ID = ID, RootPath = bucketFolder, BackupPath = BackupPath };
                storage.SetBackupOptions(UseAdvancedMode, BackupSettings);
                return storage;
            }
        }

        public override CBackupCloudStorageProvider GetCloudStorageProviderType
        {
            get { return CBackupCloudStorageProvider.S3Compatible; }
        }

        public override CloudPath GetCloudPath(CloudPathRequest request)
        {
            return Storage.GetCloudPath(request);
        }

        public override CloudPath GetCloudPath(VersionPathInfo version)
        {
            return Storage.GetCloudPath(version);
        }

        public override string GetCloudDestinationFolder(string cloudPath)
        {
            return Storage.GetCloudDestinationFolder(cloudPath);
        }

        public override string GetRootFolderPath(bool includePrefix)
        {
            return Storage.GetRootFolderPath(includePrefix);
        }

        public override StorageServer GetServer()
        {
            return Storage.GetServer();
        }

        public override StoredFile GetBlockLevel2File(IBackupVersion version, BlockLevelFilePurpose mode)
        {
            return Storage.GetBlockLevel2File(version, mode);
        }

        public override string StoreVersion(string localPath, string historyPath, DateTime backupTimeUtc)
        {
            return Storage.StoreVersion(localPath, historyPath, backupTimeUtc);
        }

        public override System.IO.Stream OpenStoredVersion(string cloudPath)
        {
            return Storage.OpenStoredVersion(cloudPath);
        }

        public override void DeleteStoredVersion(string cloudPath)
        {
            Storage.DeleteStoredVersion(cloudPath);
        }
    }
}
