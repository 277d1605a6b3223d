using System;
using System.IO;
using TorbeRo.Backup.Engine.Status;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>
    /// A local (or mounted network) folder used as a backup destination. The layout of stored
    /// versions is designed with the file backup job; members that need it throw for now.
    /// </summary>
    public class FileSystemConnection : BaseConnection
    {
        public string RootPath { get; set; }

        public string PathForShareConnect
        {
            get { return RootPath; }
        }

        public override CBackupCloudStorageProvider GetCloudStorageProviderType
        {
            get { throw new NotImplementedException(); }
        }

        public override string GetRootFolderPath(bool includePrefix)
        {
            if (!includePrefix || string.IsNullOrEmpty(BackupPath))
            {
                return RootPath;
            }
            return Path.Combine(RootPath, BackupPath);
        }

        public override string GetCloudDestinationFolder(string cloudPath)
        {
            return Path.Combine(GetRootFolderPath(true), cloudPath.TrimStart('/', '\\'));
        }

        public override CloudPath GetCloudPath(CloudPathRequest request)
        {
            throw new NotImplementedException();
        }

        public override CloudPath GetCloudPath(VersionPathInfo version)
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
