/*
 * Wraps a gateway connection and copies its ID, display name, backup path and bucket into the
 * inherited dedup connection properties once, when the adapter is built.
 */
namespace TorbeRo.Backup.Engine.Cloud.Connection
{
    /// <summary>Presents a gateway account as a dedup connection.</summary>
    public class DedupConnectionAdapter : DedupConnection
    {
        private readonly SGConnection _connection;

        public DedupConnectionAdapter(SGConnection connection)
        {
            _connection = connection;
            // A null connection is accepted, and the copied properties then keep their defaults.
            if (connection != null)
            {
                ID = connection.ID;
                DisplayName = connection.DisplayName;
                BackupPath = connection.BackupPath;
                Bucket = connection.Bucket;
            }
        }
    }
}
