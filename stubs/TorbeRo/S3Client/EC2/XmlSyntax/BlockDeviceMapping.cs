// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
using TorbeRo.Backup.Engine;

namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class BlockDeviceMapping
    {
        public string deviceName { get; set; }

        public string virtualName { get; set; }

        public Ebs ebs { get; set; }
    }
}
