/*
 * Report of an Exchange backup run: per-database results, copied, failed and scanned database
 * counts, server version and instance.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationExchangeServer : BackupNotificationBase
    {
        public ExchangeDatabaseBackupInfo[] Databases { get; set; }

        public int DatabasesCopied { get; set; }

        public int DatabasesFailed { get; set; }

        public int DatabasesScanned { get; set; }

        public string ExchangeVersion { get; set; }

        public string InstanceName { get; set; }

        public bool SendNotificationToEndUser { get; set; }
    }
}
