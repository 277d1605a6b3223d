// Stand-in for the Amazon EC2 API: the calls the EC2 backup and restore engines make; the local-folder EC2 (instances, volumes, snapshots, images as files) is still to be written.
using System;
using System.Collections.Generic;
using TorbeRo.S3Client.EC2.XmlSyntax;

namespace TorbeRo.Backup.Engine
{
    public class Ec2ApiClient
    {
        /// <summary>The id of the EC2 instance this program runs on.</summary>
        public static string GetInstanceId(abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Reservation> DescribeInstances(Ec2Connection connection, string[] instanceIds, abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Reservation> GetInstancesInfo(Ec2Connection connection, string[] instanceIds, abh cancel)
        {
            return DescribeInstances(connection, instanceIds, cancel);
        }

        /// <summary>
        /// Starts an instance from the image. shutdownTerminates makes the instance terminate when
        /// its system shuts down; blockDeviceMappings, when given, add volumes made from snapshots.
        /// </summary>
        public Reservation RunInstances(Ec2Connection connection, string imageId, string instanceType, string keyName, string securityGroupId,
            string subnetId, string iamRoleName, string instanceName, string instanceDescription, bool shutdownTerminates,
            VolumeType? volumeType, BlockDeviceMapping[] blockDeviceMappings, abh cancel)
        {
            throw new NotImplementedException();
        }

        public Reservation RunInstances(Ec2Connection connection, string imageId, string instanceType, string keyName, string securityGroupId,
            string subnetId, string iamRoleName, string instanceName, string instanceDescription, bool shutdownTerminates,
            VolumeType? volumeType, abh cancel)
        {
            return RunInstances(connection, imageId, instanceType, keyName, securityGroupId, subnetId, iamRoleName,
                instanceName, instanceDescription, shutdownTerminates, volumeType, null, cancel);
        }

        public IEnumerable<Volume> DescribeVolumes(Ec2Connection connection, string[] volumeIds, abh cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>Creates a volume of sizeGiB from the snapshot in the availability zone.</summary>
        public Volume CreateVolume(Ec2Connection connection, string snapshotId, string availabilityZone, long sizeGiB,
            int? iops, bool? encrypted, string kmsKeyId, VolumeType volumeType, abh cancel)
        {
            throw new NotImplementedException();
        }

        public VolumeAttachment AttachVolume(Ec2Connection connection, string deviceName, string instanceId, string volumeId, abh cancel)
        {
            throw new NotImplementedException();
        }

        public CreateSnapshotResponse CreateSnapshot(Ec2Connection connection, string description, string volumeId, abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<TorbeRo.S3Client.EC2.XmlSyntax.Snapshot> DescribeSnapshots(Ec2Connection connection, string[] snapshotIds, abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<TorbeRo.S3Client.EC2.XmlSyntax.Snapshot> GetSnapshotsById(Ec2Connection connection, string[] snapshotIds, abh cancel)
        {
            return DescribeSnapshots(connection, snapshotIds, cancel);
        }

        public DeleteSnapshotResponse DeleteSnapshot(Ec2Connection connection, string snapshotId, abh cancel)
        {
            throw new NotImplementedException();
        }

        public CreateImageResponse CreateImage(Ec2Connection connection, string name, string description, string instanceId,
            BlockDeviceMapping[] blockDeviceMappings, bool noReboot, abh cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Images matching every filter (EC2 filter names, e.g. "image-id"); owners, when given,
        /// limits them to images of those accounts.
        /// </summary>
        public IEnumerable<Image> DescribeImages(Ec2Connection connection, Dictionary<string, string> filters, string[] owners, abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<Image> GetEC2Images(Ec2Connection connection, Dictionary<string, string> filters, string[] owners, abh cancel)
        {
            return DescribeImages(connection, filters, owners, cancel);
        }

        public DeregisterImageResponse DeregisterImage(Ec2Connection connection, string imageId, abh cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>Starts an import task that makes an image from the snapshots of the disks.</summary>
        public ImportImageResponse ImportImage(Ec2Connection connection, ImageDiskContainer[] disks, abh cancel)
        {
            throw new NotImplementedException();
        }

        /// <summary>The import tasks with the given ids; all of them when importTaskIds is null.</summary>
        public IEnumerable<ImportImageTask> DescribeImportImageTasks(Ec2Connection connection, string[] importTaskIds, abh cancel)
        {
            throw new NotImplementedException();
        }

        public IEnumerable<ImportImageTask> GetImportTasks(Ec2Connection connection, string[] importTaskIds, abh cancel)
        {
            return DescribeImportImageTasks(connection, importTaskIds, cancel);
        }

        public void CreateTags(Ec2Connection connection, string[] resourceIds, Tag[] tags, abh cancel)
        {
            throw new NotImplementedException();
        }
    }
}
