using System;
using System.IO;
using TorbeRo.Backup.Engine.Status;
using TorbeRo.Base.Encryption;
using CBackupCloudStorageProvider = TorbeRo.Backup.Engine.WebService.CloudStorageProvider;

namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>
    /// A local (or mounted network) folder used as a backup destination. Each version is the file
    /// in its stored form (StoredVersionStream: compressed and encrypted as the backup options ask)
    /// at root/history path/backup time, e.g. root/home/me/a.txt/20261219-030512-123 (the history
    /// path becomes a folder holding the file's versions).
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
            get { return CBackupCloudStorageProvider.FileSystem; }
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

        public override string StoreVersion(string localPath, string historyPath, DateTime backupTimeUtc)
        {
            string cloudPath = historyPath.TrimEnd('/') + "/" + backupTimeUtc.ToString("yyyyMMdd-HHmmss-fff");
            string target = GetCloudDestinationFolder(cloudPath);
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            try
            {
                StoredVersionStream.Write(localPath, target + ".part", BackupSettings);
            }
            catch
            {
                System.IO.File.Delete(target + ".part");
                throw;
            }
            System.IO.File.Delete(target);
            System.IO.File.Move(target + ".part", target);
            return cloudPath;
        }

        /// <summary>
        /// The data of a stored version, decrypted with the run's decryption password (a backup's own
        /// when none is set) unless the run moves stored data as it is.
        /// </summary>
        public override System.IO.Stream OpenStoredVersion(string cloudPath)
        {
            string path = GetCloudDestinationFolder(cloudPath);
            return AdvancedOptions.Instance.DoNotDecompressDecrypt ? System.IO.File.OpenRead(path)
                : StoredVersionStream.Read(path, AdvancedOptions.Instance.DecryptionPassword ?? BackupSettings?.GetEncryptionSettings().Password);
        }

        /// <summary>Deletes a stored version, and the file's folder when it was the last one.</summary>
        public override void DeleteStoredVersion(string cloudPath)
        {
            string target = GetCloudDestinationFolder(cloudPath);
            System.IO.File.Delete(target);
            string folder = Path.GetDirectoryName(target);
            if (Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
            {
                Directory.Delete(folder);
            }
        }

        /// <summary>An item stored in this folder is where its location (full path) says.</summary>
        public override CloudPath GetCloudPath(CloudPathRequest request)
        {
            return new CloudPath(Path.GetDirectoryName(request.Location), Path.GetFileName(request.Location));
        }

        /// <summary>A stored version is where its recorded stored path says, under the root.</summary>
        public override CloudPath GetCloudPath(VersionPathInfo version)
        {
            string target = GetCloudDestinationFolder(version.DatabaseCloudPath);
            return new CloudPath(Path.GetDirectoryName(target), Path.GetFileName(target));
        }

        public override StorageServer GetServer()
        {
            return new StorageServer(RootPath);
        }

        /// <summary>A stored block-level version is read as it is, with nothing to prepare.</summary>
        public override StoredFile GetBlockLevel2File(IBackupVersion version, BlockLevelFilePurpose mode)
        {
            return new FileRestoreTask(this, ((BackupVersion)version).CloudPath);
        }
    }
}
