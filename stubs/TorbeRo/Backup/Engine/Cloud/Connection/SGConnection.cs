// Stand-in for the vendor's managed storage gateway account: compiles against the engine; storage operations are not available yet.
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class SGConnection : S3CommonConnection
    {
        public string SGFolderPath { get; set; }

        public string SGCloudTypeValue { get; set; }
    }
}
