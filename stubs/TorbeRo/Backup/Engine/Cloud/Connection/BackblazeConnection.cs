// Stand-in for a Backblaze B2 account: its storage is S3CommonConnection's bucket folder.
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    public class BackblazeConnection : S3CommonConnection
    {
    }
}
