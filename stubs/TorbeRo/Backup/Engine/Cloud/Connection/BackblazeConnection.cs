// Stand-in for a Backblaze B2 account: compiles against the engine; storage operations are not available yet.
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class BackblazeConnection : S3CommonConnection
    {
    }
}
