// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.Backup.Engine
{
    public class Ebs
    {
        public string volumeId { get; set; }

        public string snapshotId { get; set; }

        public bool deleteOnTermination { get; set; }
    }
}
