using System;
using System.Collections.Generic;
using System.Linq;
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
        /// The boot record, then each volume at its offset (zeros between), up to the disk's
        /// capacity or, when that is unset, the end of the last volume.
        /// </summary>
        public SparseStream Content
        {
            get
            {
                var parts = new List<SparseStream> { RestoreDisk.BootsectorStream };
                long at = RestoreDisk.BootsectorStream.Length;
                foreach (RestoreDisk.RestoreVolume volume in RestoreDisk.RestoreVolumes.OrderBy(v => v.SourceVolume.Offset))
                {
                    parts.Add(new ZeroStream(volume.SourceVolume.Offset - at));
                    parts.Add(volume.Stream);
                    at = volume.SourceVolume.Offset + volume.Stream.Length;
                }
                parts.Add(new ZeroStream(Math.Max(0, RestoreDisk.Capacity - at)));
                return new ConcatStream(Ownership.None, parts.ToArray());
            }
        }
    }
}
