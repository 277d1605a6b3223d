// Stand-in for an Amazon Glacier account: its storage is S3CommonConnection's bucket folder, read at once (no retrieval to wait for).
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class GlacierConnection : S3CommonConnection
    {
    }
}
