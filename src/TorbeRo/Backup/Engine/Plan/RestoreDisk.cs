using System;
using System.Collections.Generic;
using System.Linq;
using DiscUtils.Streams;
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.Backup.Engine;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// One disk of a disk-image restore: the stored source disk, the volumes restored from it and
    /// the destination disk (by id).
    /// </summary>
    public class RestoreDisk
    {
        /// <summary>
        /// One volume restored from the source disk to a destination volume (matched by identity).
        /// </summary>
        public class RestoreVolume
        {
            public DiskInfoCommunication SourceDisk { get; set; }

            public VolumeInfoCommunication SourceVolume { get; set; }

            public string DestinationVolumeIdentity { get; set; }

            public bool IsNeedResizeOrExclude { get; set; }

            public DiskInfoCommunication DestinationDisk { get; set; }

            public VolumeInfoCommunication DestinationVolume { get; set; }

            public SparseStream Stream { get; set; }
        }

        public RestoreDisk()
        {
            RestoreVolumes = new List<RestoreVolume>();
        }

        public string Name { get; set; }

        public long Capacity { get; set; }

        public Guid SourceDiskId { get; set; }

        public DiskInfoCommunication SourceDisk { get; set; }

        public Guid DestinationDiskId { get; set; }

        public List<RestoreVolume> RestoreVolumes { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public CacheControlMode CacheControl { get; set; }

        public SparseStream BootsectorStream { get; set; }

        /// <summary>
        /// Binds DestinationDisk and DestinationVolume of every volume to the given current disks.
        /// A volume without a matching destination volume gets the destination disk only.
        /// </summary>
        public void ActivateDestination(DiskInfoCommunication[] disks)
        {
            DiskInfoCommunication destination = disks.FirstOrDefault(d => d.DiskId == DestinationDiskId);
            foreach (RestoreVolume volume in RestoreVolumes)
            {
                volume.DestinationDisk = destination;
                volume.DestinationVolume = destination == null
                    ? null
                    : destination.Volumes.FirstOrDefault(v => v.Identity == volume.DestinationVolumeIdentity);
            }
        }
    }
}
