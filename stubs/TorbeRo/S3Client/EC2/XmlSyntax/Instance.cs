// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
using System.Collections.Generic;
using TorbeRo.Backup.Engine;

namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class Instance
    {
        public string instanceId { get; set; }

        public string instanceType { get; set; }

        public string keyName { get; set; }

        public string subnetId { get; set; }

        public string rootDeviceName { get; set; }

        public BlockDeviceMapping[] blockDeviceMappings { get; set; }

        public InstanceState instanceState { get; set; }

        public Tag[] tags { get; set; }

        public List<SecurityGroup> SecurityGroups { get; set; }
    }

    public class InstanceState
    {
        public InstanceStateCodes code { get; set; }
    }

    public class SecurityGroup
    {
        public string groupId { get; set; }
    }
}
