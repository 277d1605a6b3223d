// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.S3Client.EC2.XmlSyntax
{
    public class Snapshot
    {
        public string snapshotId { get; set; }

        public string volumeId { get; set; }

        public string status { get; set; }

        public string progress { get; set; }

        public string description { get; set; }
    }
}
