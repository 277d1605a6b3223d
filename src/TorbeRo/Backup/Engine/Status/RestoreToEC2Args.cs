namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>The EC2 target of a restore plan (also the EC2 account of an EC2 backup plan).</summary>
    public class RestoreToEC2Args
    {
        public enum EC2RestoreTypeEnum
        {
            SingleVolume,
            EBSSnapshotToStandaloneAMI
        }

        public EC2RestoreTypeEnum EC2RestoreType { get; set; }

        public string RegionName { get; set; }

        public string AvailabilityZone { get; set; }

        public string AIMRoleName { get; set; }

        public VolumeType? VolumeType { get; set; }

        public string InstanceNameTag { get; set; }

        public string InstancePlanTag { get; set; }
    }
}
