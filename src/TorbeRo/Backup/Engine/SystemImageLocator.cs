using System;
using TorbeRo.Backup.Engine.Cloud.Connection;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Finds the stored system images of an account from their metadata files.
    /// </summary>
    public class SystemImageLocator
    {
        private readonly BaseConnection connection;
        private readonly string accountPath;

        private SystemImageLocator(BaseConnection connection, string accountPath)
        {
            this.connection = connection;
            this.accountPath = accountPath;
        }

        public static SystemImageLocator Create(BaseConnection connection, string accountPath)
        {
            return new SystemImageLocator(connection, accountPath);
        }

        /// <summary>
        /// The newest image made at or before the given time, or null, read from the stored versions
        /// of the image description file. Backups record full or differential, not the restore's
        /// software kinds, so every image matches the kind.
        /// </summary>
        public SystemImageSet GetImageSet(SystemImageBackupKinds kind, DateTime pointInTimeUtc)
        {
            SystemImageBackupData newest = StoredDescription.Newest<SystemImageBackupData>(connection,
                "/" + ItemFactory.Create(true, ItemFactory.ImageInfoFileName).Replace('\\', '/'), data => data.CreateDateUTC, pointInTimeUtc);
            return newest == null ? null : new SystemImageSet { ImageFilePath = newest.BackupFolderName, PartFiles = newest.Files };
        }
    }
}
