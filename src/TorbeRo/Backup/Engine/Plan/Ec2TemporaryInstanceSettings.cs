namespace TorbeRo.Backup.Engine.Plan
{
    /// <summary>
    /// The helper instance started for a file-level restore from an EC2 backup.
    /// </summary>
    public class Ec2TemporaryInstanceSettings
    {
        public const string DefaultInstanceType = "t2.micro";

        public string AMI { get; set; }

        public string InstanceType { get; set; }

        public string SecurityGroupId { get; set; }

        public string SubnetId { get; set; }

        public string AIMRoleName { get; set; }

        public string GetInstanceTypeOrDefault()
        {
            return string.IsNullOrEmpty(InstanceType) ? DefaultInstanceType : InstanceType;
        }
    }
}
