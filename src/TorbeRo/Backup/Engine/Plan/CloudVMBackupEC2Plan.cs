using System;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// Backup of an EC2 instance: snapshots of its volumes, optionally an AMI and a dump of the
    /// disks to storage.
    /// </summary>
    public class CloudVMBackupEC2Plan : BaseBackupPlan
    {
        public RestoreToEC2Args EC2Args { get; set; }

        public Ec2VolumeSelection[] VolumesEc2 { get; set; }

        public bool CreateAMI { get; set; }

        public bool UploadDump { get; set; }

        public bool DisableDASDIO { get; set; }

        public bool UsePersistentVss { get; set; }

        public Guid VSSProviderID { get; set; }

        public TimeSpan AMIRetentionTime { get; set; }

        public int AMIRetentionNumberOfVersions { get; set; }

        public bool AMIRetentionDeleteLastVersion { get; set; }

        public TimeSpan SnapshotsRetentionTime { get; set; }

        public int SnapshotsRetentionNumberOfVersions { get; set; }

        public bool SnapshotsRetentionDeleteLastVersion { get; set; }
    }
}
