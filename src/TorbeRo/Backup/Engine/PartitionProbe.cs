using System;
using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Reads the boot-time marker an OS leaves on its disk; 0 or less when none is found.
    /// </summary>
    public class PartitionProbe
    {
        /// <summary>Where a started OS leaves its marker on the boot volume (an 8-byte value).</summary>
        public const string MarkerPath = @"Windows\bootstat.dat";

        public long Probe(VirtualDisk disk)
        {
            using (DiscFileSystem fs = DiskInspector.OpenBootVolume(disk))
            {
                if (fs == null || !fs.FileExists(MarkerPath))
                {
                    return 0;
                }
                var marker = new byte[8];
                using (System.IO.Stream file = fs.OpenFile(MarkerPath, System.IO.FileMode.Open))
                {
                    file.Read(marker, 0, 8);
                }
                return BitConverter.ToInt64(marker, 0);
            }
        }
    }
}
