// Stand-in for the EC2 step that joins the uploaded disks into one machine image: works through the EC2 stand-in client.
using System;
using System.Collections.Generic;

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

        /// <summary>Makes one machine image from the uploaded EC2 disks and reports progress.</summary>
        public override void Execute()
        {
            throw new NotImplementedException();
        }
    }
}
