using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Serializable description of one volume as stored in plans and in the disk-image metadata.
    /// </summary>
    public class VolumeInfoCommunication
    {
        public VolumeInfoCommunication()
        {
            MountPoints = new string[0];
        }

        public Guid DiskId { get; set; }

        public string Identity { get; set; }

        public bool Enabled { get; set; }

        public bool IsBoot { get; set; }

        public bool IsBitLockerMode { get; set; }

        public FileSystemType FileSystemType { get; set; }

        public string Label { get; set; }

        public long Length { get; set; }

        /// <summary>Where the volume starts on its disk, in bytes.</summary>
        public long Offset { get; set; }

        public long UsedSpace { get; set; }

        public int BytesPerSector { get; set; }

        public string[] MountPoints { get; set; }

        public string MountPointsInfo { get; set; }

        public VolumeInfoBackupOptions BackupOptions { get; set; }
    }
}
