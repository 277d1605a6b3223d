/*
 * Result of one Exchange database in a run: message, result, original and compressed sizes,
 * encryption flag and file count.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class ExchangeDatabaseBackupInfo
    {
        public string DatabaseName { get; set; }

        public string Message { get; set; }

        public ActionCommandResult Result { get; set; }

        public long Size { get; set; }

        public long CompressedSize { get; set; }

        public bool Encrypted { get; set; }

        public long FileCount { get; set; }
    }
}
