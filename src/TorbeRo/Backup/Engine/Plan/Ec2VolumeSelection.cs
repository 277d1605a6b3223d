using System;

namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// One volume selected in an EC2 backup plan, identified by the local disk id.
    /// </summary>
    public class Ec2VolumeSelection
    {
        public Guid? DiskId { get; set; }
    }
}
