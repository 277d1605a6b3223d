using System;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Disk-image backup plan: whole disks or selected volumes, read block by block.
    /// </summary>
    public class BackupDiskImagePlan : BaseBackupPlan
    {
        /// <summary>
        /// Which disks are backed up. Any value other than AllDisks and SystemDisk means the
        /// volumes enabled in DiskInfo.
        /// </summary>
        public enum BackupVolumeMode
        {
            SelectedVolumes = 0,
            AllDisks,
            SystemDisk
        }

        public string InstanceName { get; set; }

        public BackupVolumeMode BackupVolumes { get; set; }

        public DiskInfoCommunication[] DiskInfo { get; set; }

        public bool ExcludeEnabled { get; set; }

        public bool SyntheticFull { get; set; }

        public bool ToBeRestarted { get; set; }

        public bool DisableVSS { get; set; }

        public bool DisableDASDIO { get; set; }

        public bool UsePersistentVss { get; set; }

        public Guid VSSProviderID { get; set; }

        public StreamReadOption StreamReadOption { get; set; }

        public bool UseDifferentialUpload { get; set; }

        public long BlockSize { get; set; }

        public int CopyBufferSize { get; set; }

        public int PrefetchBlockCount { get; set; }
    }
}
