using System;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// A physical disk behind a disk-image source, whose used-sector bitmap is backed up.
    /// </summary>
    public class PhysycalDiscInfo
    {
        public Guid DiskGuid { get; set; }

        public Guid DiskId { get; set; }
    }
}
