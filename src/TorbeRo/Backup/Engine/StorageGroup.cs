namespace TorbeRo.Backup.Engine
{
    /// <summary>An Exchange storage group: databases sharing one transaction-log folder.</summary>
    public class StorageGroup
    {
        public string Name { get; set; }

        public string LogPath { get; set; }
    }
}
