// Stand-in for the EC2 step that builds an instance from the uploaded disks: works through the EC2 stand-in client.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    public class EC2InstanceHandler : BackupItem
    {
        private readonly List<Ec2DiskUpload> disks;
        private readonly Ec2Client client;
        private readonly Action<string> progress;

        public EC2InstanceHandler(List<Ec2DiskUpload> disks, Ec2Client client, Action<string> progress)
        {
            this.disks = disks;
            this.client = client;
            this.progress = progress;
        }

        /// <summary>Builds the EC2 instance from the uploaded disks (system disk first) and reports progress.</summary>
        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
