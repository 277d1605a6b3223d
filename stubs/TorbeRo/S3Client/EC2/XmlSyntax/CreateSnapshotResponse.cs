// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class CreateSnapshotResponse : Ec2Response
    {
        public string snapshotId { get; set; }

        /// <summary>The size of the snapshotted volume in GiB.</summary>
        public string volumeSize { get; set; }
    }
}
