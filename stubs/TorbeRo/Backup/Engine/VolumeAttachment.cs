// Stand-in for the Amazon EC2 API data: plain data read and written by the EC2 stand-in client.
namespace TorbeRo.Backup.Engine
{
    public class VolumeAttachment
    {
        public string volumeId { get; set; }

        public string instanceId { get; set; }

        public string device { get; set; }
    }
}
