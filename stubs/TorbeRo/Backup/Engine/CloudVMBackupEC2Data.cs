// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
using TorbeRo.Backup.DiskImage.data;
using TorbeRo.S3Client.EC2.XmlSyntax;

namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// The metadata file stored with an EC2 instance backup: the instance, its disks, snapshots and image.
    /// </summary>
    public class CloudVMBackupEC2Data
    {
        public static string GetMetafileName
        {
            get { return "ec2-backup.xml"; }
        }

        public static string GetMetafilePath
        {
            get { return HistoryPathHelper.CloudVMBackupEC2FolderName + AlohaFileSystemHelper.PathSeparator + GetMetafileName; }
        }

        public string ImageId { get; set; }

        public Instance InstanceDetails { get; set; }

        public DiskInfoCommunication[] Disks { get; set; }

        public CloudVMBackupEC2SnapshotData[] Snapshots { get; set; }
    }
}
