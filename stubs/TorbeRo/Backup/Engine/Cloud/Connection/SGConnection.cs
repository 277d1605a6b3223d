// Stand-in for the vendor's managed storage gateway account: its storage is S3CommonConnection's bucket folder; deduplication
// stays refused by the licence stand-in.
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class SGConnection : S3CommonConnection
    {
        public string SGFolderPath { get; set; }

        public CloudType? SGCloudTypeValue { get; set; }
    }
}
