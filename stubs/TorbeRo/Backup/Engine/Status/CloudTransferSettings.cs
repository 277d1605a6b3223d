// Stand-in for the transfer settings of a cloud compute client (EC2, Azure, GCE): keeps the chunk size the restore sets.
namespace TorbeRo.Backup.Engine.Status
{
    public class CloudTransferSettings
    {
        /// <summary>The upload chunk size in bytes; -1 lets the client choose.</summary>
        public long ChunkSize { get; private set; }

        public void SetChunkSize(long size)
        {
            ChunkSize = size;
        }
    }
}
