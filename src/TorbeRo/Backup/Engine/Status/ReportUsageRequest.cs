using TorbeRo.Backup.Engine.WebService;

namespace TorbeRo.Backup.Engine.Status
{
    /// <summary>
    /// Usage report (restored or uploaded bytes) for the management service.
    /// </summary>
    public class ReportUsageRequest
    {
        public string AccountID { get; set; }

        public string BackupPrefix { get; set; }

        public string BucketName { get; set; }

        public string ComputerName { get; set; }

        public string DecryptedHID { get; set; }

        public CloudStorageProvider StorageProvider { get; set; }

        public long UsedSpace { get; set; }

        public ReportType ReportUsageType { get; set; }
    }
}
