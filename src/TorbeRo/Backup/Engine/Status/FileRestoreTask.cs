using System.IO;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>One stored file a restore or a delete works on, named by its storage key.</summary>
    public class FileRestoreTask : StoredFile
    {
        public FileRestoreTask(BaseConnection connection, string key)
            : base(connection, key)
        {
            Key = key;
        }

        public string Key { get; private set; }

        public string GetName()
        {
            return BackupPathHelper.GetFileName(Key);
        }

        public string GetFileName()
        {
            return GetName();
        }

        /// <summary>The storage path, for logs.</summary>
        public string GetStoragePath()
        {
            return Key;
        }

        public new string CloudPath()
        {
            return base.CloudPath;
        }

        /// <summary>Stored copies are read as they are; nothing to retrieve first.</summary>
        public override void Prepare(CancellationState cancel)
        {
        }

        public override Stream GetStream(RunCancelToken cancel)
        {
            return Connection.OpenStoredVersion(Key);
        }

        public override Stream OpenConfig(CancellationState cancel)
        {
            return GetStream(null);
        }
    }
}
