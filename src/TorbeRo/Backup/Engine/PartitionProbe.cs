using System;
using DiscUtils;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Reads the boot-time marker an OS leaves on its disk; 0 or less when none is found.
    /// </summary>
    public class PartitionProbe
    {
        public long Probe(VirtualDisk disk)
        {
            throw new NotImplementedException();
        }
    }
}
