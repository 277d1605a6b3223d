/*
 * Report of a system image backup: backup type, compression and encryption flags, original,
 * compressed and synthetic sizes, file count, and a creation time held as a string.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationSystemImage : BackupNotificationBase
    {
        public SystemImageBackupType BackupType { get; set; }

        public bool Compressed { get; set; }

        public bool Encrypted { get; set; }

        public long CompressedSize { get; set; }

        public string CreateDateUTC { get; set; }

        public int FilesCount { get; set; }

        public long OriginalSize { get; set; }

        public long SyntheticSize { get; set; }

        public bool Synthetic { get; set; }

        public bool SendNotificationToEndUser { get; set; }
    }
}
