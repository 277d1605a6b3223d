// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
using System;

namespace TorbeRo.Backup.Engine
{
    public class CloudVMBackupEC2SnapshotData
    {
        public string VolumeId { get; set; }

        public Guid? DiskId { get; set; }

        public string SnapshotId { get; set; }

        public string VolumeSize { get; set; }
    }
}
