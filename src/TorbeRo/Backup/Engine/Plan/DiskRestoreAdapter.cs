using System.Collections.Generic;
using System.Linq;
using DiscUtils;
using DiscUtils.Partitions;
using DiscUtils.Streams;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Presents a disk being restored (its stored volumes) as disk content for the disk writers.
    /// </summary>
    public class DiskRestoreAdapter : IDiskContent
    {
        public DiskRestoreAdapter(RestoreDisk restoreDisk)
        {
            RestoreDisk = restoreDisk;
        }

        public RestoreDisk RestoreDisk { get; private set; }

        /// <summary>
        /// The boot record's partition table places the volumes (partition i holds the source disk's
        /// volume i); the rest reads as zeros. The disk ends at Capacity, or else after its last partition.
        /// </summary>
        public SparseStream Content
        {
            get
            {
                SparseStream boot = RestoreDisk.BootsectorStream;
                boot.Position = 0;
                var partitions = new BiosPartitionTable(boot, Geometry.FromCapacity(boot.Length)).Partitions;
                var parts = new List<SparseStream> { new SubStream(boot, 0, System.Math.Min(boot.Length, partitions.Min(p => p.FirstSector) * 512)) };
                long position = parts[0].Length;
                for (int i = 0; i < partitions.Count; i++)
                {
                    var volume = RestoreDisk.RestoreVolumes.FirstOrDefault(v => v.SourceVolume.Identity == RestoreDisk.SourceDisk.Volumes[i].Identity);
                    parts.Add(new ZeroStream(partitions[i].FirstSector * 512 - position));
                    parts.Add(volume != null ? volume.Stream : (SparseStream)new ZeroStream(partitions[i].SectorCount * 512));
                    position = partitions[i].FirstSector * 512 + parts[parts.Count - 1].Length;
                }
                parts.Add(new ZeroStream(System.Math.Max(0, RestoreDisk.Capacity - position)));
                return new ConcatStream(Ownership.None, parts);
            }
        }
    }
}
