// Stand-in for the EC2 step that builds an instance from the uploaded disks of a VM restore: the same work as JoinDisksCommand through the EC2 stand-in client.
using System;
using System.Collections.Generic;
using TorbeRo.Backup.Engine.Status;

namespace TorbeRo.Backup.Engine
{
    public class EC2InstanceHandler : JoinDisksCommand
    {
        public EC2InstanceHandler(List<Ec2DiskUpload> disks, Ec2Client client, Action<string> progress)
            : base(disks, client, progress)
        {
        }
    }
}
