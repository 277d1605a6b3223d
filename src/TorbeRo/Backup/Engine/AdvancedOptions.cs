namespace TorbeRo.Backup.Engine
{
    /// <summary>
    /// Process-wide transfer options. Instance is the shared set; a host may hold its own.
    /// </summary>
    public class AdvancedOptions
    {
        public const int DefaultArchiveBlockSize = 1024 * 1024;

        private static readonly AdvancedOptions instance = new AdvancedOptions();

        public AdvancedOptions()
        {
            ArchiveBlockSize = DefaultArchiveBlockSize;
        }

        public static AdvancedOptions Instance
        {
            get { return instance; }
        }

        public string DecryptionPassword { get; set; }

        public bool DoNotDecompressDecrypt { get; set; }

        public bool UseCompressionContainer { get; set; }

        public bool UseSynchronousTransferForFiles { get; set; }

        public int ArchiveBlockSize { get; set; }
    }
}
