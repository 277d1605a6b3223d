// Stand-in for the EC2 step that joins the uploaded disks into one machine image: imports an image from the disks' snapshots through the EC2 stand-in client and, for a machine, runs an instance of it.
using System;
using System.Collections.Generic;
using System.Linq;
using TorbeRo.S3Client.EC2.XmlSyntax;

namespace TorbeRo.Backup.Engine.Status
{
    public class JoinDisksCommand : BackupItem
    {
        private readonly List<Ec2DiskUpload> disks;
        private readonly Ec2Client client;
        private readonly Action<string> progress;

        public JoinDisksCommand(List<Ec2DiskUpload> disks, Ec2Client client, Action<string> progress)
        {
            this.disks = disks;
            this.client = client;
            this.progress = progress;
        }

        /// <summary>Makes one machine image from the uploaded EC2 disks (system disk first), runs an instance of it for a machine, and reports progress.</summary>
        public override void Execute()
        {
            Ec2ApiClient ec2 = client.CreateApiClient();
            Ec2Connection connection = client.GetEndpointBuilder().Build();
            RestoreToEC2Args args = client.Config;
            string imageId = ec2.ImportImage(connection, disks.Select(d => new ImageDiskContainer { SnapshotId = d.SnapshotId }).ToArray(), null).imageId;
            progress(imageId);
            string resourceId = imageId;
            if (disks.Count > 0 && disks[0].CreateInstance)
            {
                resourceId = ec2.RunInstances(connection, imageId, null, null, null, null, args.AIMRoleName, args.InstanceNameTag, null, false, args.VolumeType, null).instances[0].instanceId;
                progress(resourceId);
            }
            ec2.CreateTags(connection, new[] { resourceId }, new[] { new Tag { key = "Name", value = args.InstanceNameTag }, new Tag { key = "Plan", value = args.InstancePlanTag } }, null);
        }
    }
}
