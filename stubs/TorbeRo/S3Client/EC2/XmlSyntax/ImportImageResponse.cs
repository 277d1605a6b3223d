// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class ImportImageResponse : Ec2Response
    {
        public string imageId { get; set; }

        public string importTaskId { get; set; }
    }
}
