// Stand-in for an S3-compatible cloud storage account: compiles against the engine; storage operations are not available yet.
using System;
using TorbeRo.Backup.Engine.Status;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class S3CommonConnection : BaseConnection
    {
        public string ServicePoint { get; set; }

        public bool UseSSL { get; set; }

        public override CBackupCloudStorageProvider GetCloudStorageProviderType
        {
            get { throw new NotImplementedException(); }
        }

        public override CloudPath GetCloudPath(CloudPathRequest request)
        {
            throw new NotImplementedException();
        }

        public override CloudPath GetCloudPath(VersionPathInfo version)
        {
            throw new NotImplementedException();
        }

        public override string GetCloudDestinationFolder(string cloudPath)
        {
            throw new NotImplementedException();
        }

        public override string GetRootFolderPath(bool includePrefix)
        {
            throw new NotImplementedException();
        }

        public override StorageServer GetServer()
        {
            throw new NotImplementedException();
        }

        public override BackupSession2 GetBlockLevel2File(IBackupVersion version, NG mode)
        {
            throw new NotImplementedException();
        }
    }
}
