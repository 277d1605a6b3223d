using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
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
            PlanHistory.File info = new Status.HistoryComparer(connection, false, false).B()
                .GetFile("/" + ItemFactory.Create(true, ItemFactory.ImageInfoFileName).Replace('\\', '/'));
            SystemImageBackupData newest = null;
            foreach (FileVersion version in info == null ? new List<FileVersion>() : info.Versions)
            {
                using (Stream stream = connection.OpenStoredVersion(version.CloudPath))
                {
                    var data = (SystemImageBackupData)new XmlSerializer(typeof(SystemImageBackupData)).Deserialize(stream);
                    if (data.CreateDateUTC <= pointInTimeUtc && (newest == null || data.CreateDateUTC > newest.CreateDateUTC))
                        newest = data;
                }
            }
            return newest == null ? null : new SystemImageSet { ImageFilePath = newest.BackupFolderName, PartFiles = newest.Files };
        }
    }
}
