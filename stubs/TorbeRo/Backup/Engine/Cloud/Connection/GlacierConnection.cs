// Stand-in for an Amazon Glacier account: compiles against the engine; storage operations are not available yet.
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class GlacierConnection : S3CommonConnection
    {
    }
}
