// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
using TorbeRo.S3Client.EC2.XmlSyntax;

namespace TorbeRo.Backup.Engine
{
    public class Image
    {
        public string imageId { get; set; }

        public ImageBlockDeviceMapping[] blockDeviceMappings { get; set; }
    }
}
