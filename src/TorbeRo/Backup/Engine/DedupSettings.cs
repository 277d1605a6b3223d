namespace TorbeRo.Backup.Engine
{
    /// <summary>The settings of a deduplicating destination: where its block database is kept.</summary>
    public class DedupSettings
    {
        public string DatabasePath { get; set; }

        public long BlockSize { get; set; }
    }
}
