// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.Backup.Engine
{
    public class Volume
    {
        public string volumeId { get; set; }

        public string snapshotId { get; set; }

        public string status { get; set; }

        public int size { get; set; }
    }
}
