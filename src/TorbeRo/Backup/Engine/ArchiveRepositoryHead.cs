namespace TorbeRo.Backup.Engine
{
    /// <summary>The newest state of a deduplication repository.</summary>
    public class ArchiveRepositoryHead
    {
        /// <summary>True when the last run that wrote the repository completed.</summary>
        public bool Backup { get; set; }

        public int FullBackupFileVersion { get; set; }

        /// <summary>The stream checksum (compression, encryption, block size) the blocks were made with.</summary>
        public byte[] StreamChecksums { get; set; }
    }
}
