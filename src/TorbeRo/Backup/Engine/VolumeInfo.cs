/*
 * Describes one volume found at backup time, with its mount points and options, and tests whether
 * it is mounted at a given path.
 */
using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A volume found on a disk-image source at backup time.
    /// </summary>
    public class VolumeInfo
    {
        /// <summary>
        /// MountPoints starts empty, so MoutedTo on a fresh object returns false instead of
        /// failing.
        /// </summary>
        public VolumeInfo()
        {
            MountPoints = new string[0];
        }

        public Guid DiskId { get; set; }

        public string Identity { get; set; }

        public bool Enabled { get; set; }

        public bool Supported { get; set; }

        public bool RequiredBySystem { get; set; }

        public FileSystemType FileSystemType { get; set; }

        public string[] MountPoints { get; set; }

        public VolumeInfoBackupOptions BackupOptions { get; set; }

        public bool MoutedTo(string mountPoint)
        {
            foreach (string own in MountPoints)
            {
                // Trailing slashes are dropped on both sides and case is ignored, so 'D:\' matches
                // 'd:'; a null argument counts as an empty path.
                if (string.Equals(own.TrimEnd('\\', '/'), (mountPoint ?? string.Empty).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
