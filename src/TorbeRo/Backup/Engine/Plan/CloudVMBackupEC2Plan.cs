using System;
using System.Xml;
using System.Xml.Serialization;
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

        [XmlIgnore]
        public TimeSpan AMIRetentionTime { get; set; }

        /// <summary>The plan file's form of the TimeSpan above (xs:duration, e.g. PT30M): XmlSerializer reads no TimeSpan.</summary>
        [XmlElement("AMIRetentionTime")]
        public string AMIRetentionTimeValue { get { return XmlConvert.ToString(AMIRetentionTime); } set { AMIRetentionTime = XmlConvert.ToTimeSpan(value); } }

        public int AMIRetentionNumberOfVersions { get; set; }

        public bool AMIRetentionDeleteLastVersion { get; set; }

        [XmlIgnore]
        public TimeSpan SnapshotsRetentionTime { get; set; }

        [XmlElement("SnapshotsRetentionTime")]
        public string SnapshotsRetentionTimeValue { get { return XmlConvert.ToString(SnapshotsRetentionTime); } set { SnapshotsRetentionTime = XmlConvert.ToTimeSpan(value); } }

        public int SnapshotsRetentionNumberOfVersions { get; set; }

        public bool SnapshotsRetentionDeleteLastVersion { get; set; }
    }
}
