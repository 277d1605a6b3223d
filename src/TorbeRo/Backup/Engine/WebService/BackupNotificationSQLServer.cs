/*
 * Report of a SQL Server backup run: per-database results with their backup types, copied, failed
 * and scanned counts, instance and version.
 */
namespace TorbeRo.Backup.Engine.WebService
{
    public class BackupNotificationSQLServer : BackupNotificationBase
    {
        public SQLDatabaseBackupInfo[] Databases { get; set; }

        public int DatabasesCopied { get; set; }

        public int DatabasesFailed { get; set; }

        public int DatabasesScanned { get; set; }

        public string InstanceName { get; set; }

        public string SqlVersion { get; set; }

        public bool SendNotificationToEndUser { get; set; }
    }
}
