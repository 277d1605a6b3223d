using System;
using TorbeRo.Backup.Engine;

namespace TorbeRo.Backup.DiskImage.data
{
    /// <summary>
    /// Serializable description of one disk as stored in plans and in the disk-image metadata.
    /// </summary>
    public class DiskInfoCommunication
    {
        public DiskInfoCommunication()
        {
            Volumes = new VolumeInfoCommunication[0];
            Geometry = new DiskGeometryData();
        }

        public Guid DiskId { get; set; }

        public uint? DiskNumber { get; set; }

        public bool Enabled { get; set; }

        public bool EnabledPropertyWorksIndependently { get; set; }

        public string Model { get; set; }

        public ushort? SCSITargetId { get; set; }

        public PartitionTableType PartitionTableType { get; set; }

        public DiskGeometryData Geometry { get; set; }

        public VolumeInfoCommunication[] Volumes { get; set; }

        public VolumeInfoCommunication BootVolume
        {
            get
            {
                foreach (VolumeInfoCommunication volume in Volumes ?? new VolumeInfoCommunication[0])
                {
                    if (volume.IsBoot)
                    {
                        return volume;
                    }
                }
                return null;
            }
        }

        public string GetVolumeFileName(VolumeInfoCommunication volume, string folderName)
        {
            return VolumePathResolver.VolumeImage(DiskId, folderName, volume.FileSystemType, volume.Identity, volume.IsBitLockerMode);
        }
    }
}
